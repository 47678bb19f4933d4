/*
 * Fires its completedTriggers when the named level is stored as completed and the player's level
 * reaches requiredXPLevel. It checks once at Start and again whenever ReRunAllChecks runs over the
 * static registry. While signed in, it also posts that level's saved best score and achievement.
 */
using UnityEngine;
using System.Collections.Generic;

public class JELevelCompletedTrigger : MonoBehaviour {
	public string requiredlevelName;
	public int requiredXPLevel;
	public OnTriggerInteraction[] completedTriggers;
	
	public static List<JELevelCompletedTrigger> levelCompleteChecks = new List<JELevelCompletedTrigger>();
	
	public static void ReRunAllChecks() {
		
		foreach (JELevelCompletedTrigger tg in levelCompleteChecks) {
			// Runs every registered trigger; a trigger leaves the list when it is destroyed.
			tg.TriggerCheck();
		}
	}
	// Use this for initialization
	void Start () {
		
		this.TriggerCheck();
		// Registers only after the first check has already run.
		levelCompleteChecks.Add(this);
	}
	
	void OnDestroy() {
		levelCompleteChecks.Remove(this);
	}
	
	public void TriggerCheck() {
		
		// A fresh object reads the level's stored state.
		Assets.Scripts.System.Level.JELevelData foundData = new Assets.Scripts.System.Level.JELevelData(requiredlevelName);
		
		
		Assets.Scripts.System.Level.JELevelData.JELevelRelationData levelRelation;
		
		// Null when the name is in neither list; the resulting exception is caught and the IDs
		// stay empty, so nothing is reported.
		levelRelation = GlobalStatistics.levelList.GetCurrentLevel(this.requiredlevelName);
		
		try {
			foundData.highScoreID = levelRelation.GetHighScoreID();
			foundData.achievementID = levelRelation.GetAchievementID();
			
		} catch (System.Exception) {
			Debug.LogError("LevelListManager has not been added. " + this.requiredlevelName);
		}
		
		try {
			if (foundData.LevelCompleted && Social.localUser.authenticated) {
				foundData.PublishBestHighScoreAndAchivment();
			}
		} catch (System.Exception) {
		}
		
		if (foundData.LevelCompleted && GlobalStatistics.level >= this.requiredXPLevel ) {
		
			foreach(OnTriggerInteraction trg in completedTriggers) {
				trg.Trigger();
			}
			
		}
		
	}
	
}
