/*
 * Keeps one level's progress: its stars, best score, completion flag and best time. Each value is
 * stored through JEDataAccess under a key made of a field prefix followed by the level name. The
 * constructor loads the saved values and resets the per-run counters. During play, callers update
 * currentHighScore, currentPlayTime and starsAchieved. Setting LevelCompleted to true fixes the
 * run time, and then WriteAllData reports to Social, merges the bests and saves.
 * PublishBestHighScoreAndAchivment posts the saved best once, guarded by a stored levelPosted
 * flag.
 */
using UnityEngine;
using System;
using Assets.Scripts.System.Security;

namespace Assets.Scripts.System.Level {
	public class JELevelData {
		
		public bool levelUp = false;
		
		public int xpCollected;
		public int CoinsCollected;
		
		public float currentPlayTime = 0.0f;
		public float completionTime = 0.0f;
		
		
		public string name;
		/// <summary>
		/// Completion state as read from storage, kept apart from the live flag so
		/// FirstTimeCompleted can tell that this run is the first completion.
		/// </summary>
		bool loadedCompleted;
		bool levelCompleted = false;
		
		int _starsAchieved = 0;
		/// <summary>
		/// Star count last read from or written to storage; SaveAllValues compares against it so
		/// that only newly earned stars are saved and counted globally.
		/// </summary>
		int _loadedStars = 0;
		
		public string highScoreID = string.Empty;
		public string achievementID = string.Empty;
		
		public int bestHighScore;
		
		
		public int currentHighScore;
		
		/// <summary>
		/// A negative value means no time is recorded yet, and WriteAllData always replaces it with
		/// the run's time.
		/// </summary>
		public float bestCompletionTime = -1.0f;
		
		public JELevelComplete levelRequirments;
		public JEChallangeManager challenges;
		
		public JELevelData(string name) {
			this.name = name;
			this.LoadData();
		}
	
		
		
		/// <summary>
		/// Links a level name to its successor, given as nextLevelNbr, an index into
		/// JELevelListManager.levelRelations, and to its service IDs.
		/// </summary>
		[global::System.Serializable]
		public class JELevelRelationData {
			public int nextLevelNbr;
			public GameObject nextLevelRenderer;
			public string levelName;
			
			public string gameServiceHighScoreID = string.Empty;
			public string iosHighScoreID = string.Empty;
			
			public string levelCompletedAchievementID = string.Empty;
			public string iosAchievementID = string.Empty;
			
			
			public string GetHighScoreID() {
				return gameServiceHighScoreID;
				
			}
			
			public string GetAchievementID() {
				return levelCompletedAchievementID;
						
			}
			
			
		}
		
		public bool LevelCompleted  {
			get {
				return this.levelCompleted;
				
			}
			// Setting true copies currentPlayTime into completionTime, so later play-time changes
			// do not alter the recorded run time; setting false leaves completionTime as it was.
			set {
				if (value) {
					this.completionTime = this.currentPlayTime;
				}
				
				
				this.levelCompleted = value;
			}
		}
		
		
		/// <summary>
		/// True only when storage said not completed and this run completed it; if the level was
		/// already completed when loaded, this stays false.
		/// </summary>
		public bool FirstTimeCompleted {
			get {
				if (!loadedCompleted && LevelCompleted)
					return true;
				
				return false;
			}
		}
		
		public void OnUnlockAchievement(bool result) {
			Debug.Log("JELevelData: OnUnlockAchievement " +result);
		}
		
		public int starsAchieved {
			
			get { return this._starsAchieved ;
			}
			
			set { this._starsAchieved = value;
			}
		}
		
		
		
		/// <summary>
		/// Overwrites storage without comparing to existing bests. Both star fields take the given
		/// value, so a later SaveAllValues sees no difference and adds nothing to the global star
		/// count.
		/// </summary>
		public void WriteData(int starsAchieved, int bestHighScore, bool levelComplete, int bestCompletionTime) {
			
			this._loadedStars = starsAchieved;
			this._starsAchieved = starsAchieved;
		
			JEDataAccess.SetInt("starsAchieved" + this.name, starsAchieved);
			JEDataAccess.SetInt("bestHighScore" + this.name, bestHighScore);
			JEDataAccess.SetBool("levelCompleted" + this.name, levelComplete);
			JEDataAccess.SetInt("bestCompletionTime" + this.name, bestCompletionTime);
			
		}
		
		public void LoadData() {
			
			// Stars default to 0; the other values fall back to the current field values, for
			// example -1 for the best time on a fresh object.
			this._loadedStars = this._starsAchieved = JEDataAccess.GetInt("starsAchieved" + this.name,0);
			
			
			this.bestHighScore = JEDataAccess.GetInt("bestHighScore" + this.name,this.bestHighScore);
			this.loadedCompleted = this.levelCompleted = JEDataAccess.GetBool("levelCompleted" + this.name,this.levelCompleted);
			
			// The time is stored as an int, so 42.7 seconds comes back as 42.
			this.bestCompletionTime = JEDataAccess.GetInt("bestCompletionTime" + this.name,  (int)this.bestCompletionTime);
			
			// Per-run counters are cleared on every load, including the load done by the
			// constructor.
			this.currentHighScore = 0;
			this.currentPlayTime = 0;
			
			this.xpCollected = 0;
			this.levelUp = false;
			
		}
		
		
		public void OnScorePosted(bool result) {
			Debug.Log("JELevelData: Score posted " + result);
		}
		
		
		
		public void PublishBestHighScoreAndAchivment() {
			
			// The flag is set only while authenticated; if reporting throws, it stays unset, so a
			// later call tries again.
			if (!JEDataAccess.GetBool("levelPosted" + this.name, false)) {
				try {
					if (this.highScoreID != string.Empty && Social.localUser.authenticated)
					Social.ReportScore( this.bestHighScore, this.highScoreID, OnScorePosted );
				
					if (this.achievementID != string.Empty && Social.localUser.authenticated)
						Social.ReportProgress( this.achievementID, 100.0f, OnUnlockAchievement);
				
					if (Social.localUser.authenticated)
						JEDataAccess.SetBool("levelPosted" + this.name, true);
				} catch(global::System.Exception) {}
			}
		}
		
		
		/// <summary>
		/// Reports this run's score, not the best, and clears levelPosted when not signed in or
		/// when reporting fails, so a later PublishBestHighScoreAndAchivment posts the saved best.
		/// </summary>
		public void WriteAllData(bool bestTimeIsShortest) {

			try {
				if (this.highScoreID != string.Empty && Social.localUser.authenticated) {
				Social.ReportScore( this.currentHighScore, this.highScoreID, OnScorePosted );
				}
				
				if (this.achievementID != string.Empty && Social.localUser.authenticated) {
					Social.ReportProgress( this.achievementID, 100.0f, OnUnlockAchievement);
				}
				
				if (!Social.localUser.authenticated) {
					JEDataAccess.SetBool("levelPosted" + this.name, false);	
				}
			} catch (global::System.Exception) {
				
				JEDataAccess.SetBool("levelPosted" + this.name, false);
			}
			
			if (currentHighScore > bestHighScore)
				bestHighScore = currentHighScore;
			
			
			
			// bestTimeIsShortest picks which direction counts as better. Example: best -1 and
			// completion 42.5 gives a best of 42.5, which is saved as 42.
			if (bestTimeIsShortest) {
				if (completionTime < this.bestCompletionTime || this.bestCompletionTime < 0.0f) 
					this.bestCompletionTime = completionTime;
			
			} else {
				if (completionTime > this.bestCompletionTime || this.bestCompletionTime < 0.0f) 
					this.bestCompletionTime = completionTime;
			}
			
			GlobalStatistics.AllGameTime += (int)this.completionTime;
			this.SaveAllValues(true);
		}
		
		
		/// <summary>
		/// Stars are written only when they rise. For example, with 2 stored and 3 achieved, diff
		/// is 1: it writes 3 and adds 1 to Stjarnor if updateStars is set. With 1 achieved, the
		/// stored 2 is kept. Score, completion and time are always written.
		/// </summary>
		public void SaveAllValues(bool updateStars = false) {
			
			
			int diff = starsAchieved - this._loadedStars;
			
			if (diff > 0) {
				
				JEDataAccess.SetInt("starsAchieved" + this.name, starsAchieved);
				
				if (updateStars)
					GlobalStatistics.Stjarnor += diff;
				
				this._loadedStars = starsAchieved;
				
			}
			
			JEDataAccess.SetInt("bestHighScore" + this.name, bestHighScore);
			JEDataAccess.SetBool("levelCompleted" + this.name, levelCompleted);
			JEDataAccess.SetInt("bestCompletionTime" + this.name,(int)bestCompletionTime);
			
		}
		
	}
	
}
