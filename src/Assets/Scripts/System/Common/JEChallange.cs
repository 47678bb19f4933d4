/*
 * Base component for one level challenge. Subclasses decide completion in ValidateRequirement by
 * setting completed, and the shared code here stores that flag, reports it to the platform social
 * service and mirrors it in an on-screen binder. Completion is stored as a bool under the key
 * formed by the level string followed by challengeNbr, so level "L" with challengeNbr 3 uses "L3".
 * LoadFromData reads that key at level start and then either calls the LoadIfNotCompleted hook or
 * replays SetCompleted. Save writes the key back, enables the award and unlocks the special item.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.System.Security;

namespace Assets.Scripts.System.Common
{
    public abstract class JEChallange : MonoBehaviour
    {
        /// <summary>
        ///                 DEBUG if we want to test we do not want to load from prefs at first.
        /// </summary>
        public bool debugDoNotLoadFromFile = false;

        public string achievementID = string.Empty;
        public string iosAchievementID = string.Empty;
        public JEAchievementManager.Achievements achievement;
        public JEGUIAchievementBinder onLevelAchievement;
        public int challengeNbr = 1;
        public SniperUnlockables unlockSpecial;
        public JEAwards award;
        public bool completed = false;
        public bool IsComplete { get { return this.completed; } }

        /// <summary>
        /// Static, so it is shared by every challenge instance; BindGUI looks binders up here by
        /// their achievement value.
        /// </summary>
        public static Dictionary<JEAchievementManager.Achievements, JEGUIAchievementBinder> achievementGUIs = new Dictionary<JEAchievementManager.Achievements, JEGUIAchievementBinder>();

        public abstract void ValidateRequirement();

        /// <summary>
        /// Returns true when a binder is already held or is found in the map. A newly found binder
        /// is brought up to date with SetCompleted, because any earlier SetCompleted ran while no
        /// binder was held.
        /// </summary>
        public bool BindGUI()
        {
            if (onLevelAchievement != null)
                return true;

            if(achievementGUIs.TryGetValue(achievement, out onLevelAchievement) )
            {
                if(IsComplete)
                    this.SetCompleted();

                return true;
            }

			return false;	
        }

        /// <summary>
        /// We call this at the beginning of the level. From the level name we load the value from 
        /// file if one exists otherwise we start all over again.
        /// </summary>
        public void LoadFromData(string level)
        {
            // While the debug flag is set, completed keeps its inspector value instead of the
            // stored one.
            if(debugDoNotLoadFromFile == false)
                this.completed = JEDataAccess.GetBool(level + this.challengeNbr.ToString(), false);

            if (completed == false)
            {
                this.LoadIfNotCompleted();
            }
            else
            {
                this.SetCompleted();
            }
        }

        public virtual void LoadIfNotCompleted()
        {        
        }

        /// <summary>
        /// Save the completion state to file, so we can load it when the level re-starts.
        /// </summary>
        public void Save(string level)
        {
            if (this.award != null)
            {
                this.award.enabled = true;
            }

            if (this.unlockSpecial != null)
            {
                this.unlockSpecial.Unlock();
            }
            // Stores whatever completed currently holds; the manager calls Save only after
            // completed has turned true.
            JEDataAccess.SetBool(level + this.challengeNbr.ToString(), completed);
            this.SetCompleted();
            this.CompleteOnce();
        }

        public void CompleteOnce()
        {
            if (this.onLevelAchievement != null)
            {
                this.onLevelAchievement.SetFirstComplete();
            }
        }

        public void OnUnlockAchievement(bool result)
        {
            Debug.Log("JELevelData: OnUnlockAchievement " + result);
        }

        public void SetCompleted()
        {
            #region PLATFORM
            // Reports 100 percent only when an ID is set and the local user is signed in;
            // otherwise only the binder is updated.
            if (achievementID != string.Empty && (Social.localUser.authenticated))
            {				
                Social.ReportProgress(achievementID, 100.0f /* 100 percent */, OnUnlockAchievement);
            }
            #endregion

            if (this.onLevelAchievement != null)
            {
                this.onLevelAchievement.SetCompleted();
            }
        }

        public void SetProgress(int current, int total)
        {
            if (this.onLevelAchievement != null)
            {
                this.onLevelAchievement.SetProgress(current, total);
            }
        }
    }
}
