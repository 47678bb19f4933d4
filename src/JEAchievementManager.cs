/*
 * Drives the challenges found under one game object. At start it gathers every JEChallange in its
 * children, rejects duplicate challenge numbers, loads their saved completion and binds their
 * GUIs. After that, each time its timer fires it validates the unfinished challenges and saves
 * each one as it completes. The game object's name is the prefix for every stored completion key.
 * The static Serialize and Deserialize copy stored flags to and from a byte buffer, writing a
 * leading count and then one bool per Achievements value, and return the position just past the
 * bytes they handled.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Assets.Scripts.System.Common;
using Assets.Scripts.System.Security;

public class JEAchievementManager : MonoBehaviour {

    public enum Achievements
    {
        Achievement01,
        Achievement02,
        Achievement03,
        Achievement04,
        Achievement05,
        Achievement06,
        Achievement07,
        Achievement08,
        Achievement09,
        Achievement10,
        Achievement11,
        Achievement12,
        Achievement13,
        Achievement14,
        Achievement15,
        Achievement16,
        Achievement17,
        Achievement18,
        Achievement19,
        Achievement20,
        Achievement21,
        Achievement22,
        Achievement23,
        Achievement24,
        Achievement25,
        Achievement26,
        Achievement27,
        Achievement28,
        Achievement29,
        Achievement30,
        Achievement31,
        Achievement32,
        Achievement33,
        Achievement34,
        Achievement35,
        Achievement36,
        Achievement37,
        Achievement38,
        Achievement39,
        Achievement40,
        Achievement41,
        Achievement42,
        Achievement43,
        Achievement44,
        Achievement45,
        Achievement46,
        Achievement47,
        Achievement48,
        Achievement49,
        Achievement50,
        Achievement51,
        Achievement52,
        Achievement53,
        Achievement54,
        Achievement55,
        Achievement56,
        Achievement57,
        Achievement58,
        Achievement59,
        Achievement60
    }

    public string                               achievementManagerName;
    /// <summary>
    /// Sets how often Update validates the challenges; Update resets it after each pass.
    /// </summary>
    public JETimer                              validationFrequency = new JETimer(2.0f);
    public List<Assets.Scripts.System.Common.JEChallange> levelChallenges = new List<JEChallange>();

    /// <summary>
    /// Counts the gathered challenges whose IsComplete is true; Total counts all of them, complete
    /// or not.
    /// </summary>
    public int                                  Completed
    {
        get
        {
            int completed = 0;

            for(int i =0; i < levelChallenges.Count; i++)
            {
                if(levelChallenges[i].IsComplete)
                    completed++;
            }

            return completed;
        }
    }
    public int                                  Total       { get { return levelChallenges.Count; } }

    /// <summary>
    /// Size of the shared GUI map at the last check, so that Update can rebind when binders are
    /// added or removed.
    /// </summary>
    private int                                 lastGUIS = 0;
    /// <summary>
    /// Writes the count of Achievements names, then for each index i from 0 to 59 the flag stored
    /// under the manager name plus i, for example "Mgr0" through "Mgr59".
    /// </summary>
    public static int Serialize(string nameOfAchievementManager, byte[] data, int startPos)
    {
        Array values = Enum.GetNames(typeof(JEAchievementManager.Achievements));

        startPos = JEDataSerialization.Serialize(data, startPos, values.Length);

        for (int i = 0; i < values.Length; i++)
        {
            startPos = JEDataSerialization.Serialize(data, startPos, JEDataAccess.GetBool(nameOfAchievementManager + i.ToString(), false));
        }

        return startPos;
    }

    public static int Deserialize(string nameOfAchievementManager, byte[] data, int startPos)
    {
        Array values = Enum.GetNames(typeof(JEAchievementManager.Achievements));
        // Reads only as many flags as were stored, up to the current enum size; keys at or beyond
        // storedCount keep their current values.
        int storedCount = JEDataSerialization.DeserializeInt(data, ref startPos);

        int index = 0;
        foreach (object val in values)
        {
            if (index < storedCount)
            {
                JEDataAccess.SetBool(nameOfAchievementManager + index.ToString(), JEDataSerialization.DeserializeBool(data, ref startPos));
            }
            index++;
        }

        return startPos;
    }

    // Use this for initialization
    void Start () {
        // The object's name becomes the save prefix, so two managers with the same name share the
        // same stored keys.
        achievementManagerName = this.gameObject.name;

        levelChallenges.Clear();
        levelChallenges.AddRange(this.gameObject.GetComponentsInChildren<JEChallange>());

        // The challenge number forms the save key, so it must be unique. A duplicate throws before
        // the challenge at that index and every lower index are loaded.
        for (int i = levelChallenges.Count - 1; i >= 0; i--)
        {
            if (levelChallenges.FindAll(r => r.challengeNbr == levelChallenges[i].challengeNbr).Count >= 2)
            {
                throw new UnityException("There are more than one challenges that have the number " + levelChallenges[i].challengeNbr + " in gameobject" + this.gameObject.name);
            }
            levelChallenges[i].LoadFromData(achievementManagerName);
            // Binding can fail here if the binder has not registered yet; Update retries on every
            // pass.
            levelChallenges[i].BindGUI();
        }
    }

    void                                        Update()
    {
        bool bindNewGui = false;

        // A change in the number of registered binders forces an immediate pass, so new GUIs are
        // bound without waiting for the timer.
        if (JEChallange.achievementGUIs.Count != lastGUIS)
        {
            bindNewGui = true;
            lastGUIS = JEChallange.achievementGUIs.Count;
        }

        if (this.validationFrequency.CheckAndUpdate() || bindNewGui == true)
        {
            bool complete = true;
            validationFrequency.Reset();

            for (int i = levelChallenges.Count - 1; i >= 0; i--)
            {
                levelChallenges[i].BindGUI();

                // Only unfinished challenges are validated, so each one is saved once, on the pass
                // where it first turns complete.
                if (!levelChallenges[i].IsComplete)
                {
                    levelChallenges[i].ValidateRequirement();

                    if (levelChallenges[i].IsComplete)
                    {
                        levelChallenges[i].Save(this.achievementManagerName);
                    }
                    else
                    {
                        complete = false;
                    }
                }
            }

            if (complete)
            {
            }
        }
    }
}
