/*
 * Holds the ordered main and extra level lists and publishes itself through
 * GlobalStatistics.levelList. Serialization writes a count, then one record per level with
 * completed, stars, best score and best time, first for the main list and then for the extra list.
 * Deserialization reads the same layout and writes each record back into storage. Both read stored
 * values by level name through new JELevelData objects.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.System.Level;

public class JELevelListManager : MonoBehaviour {

	public List<JELevelData.JELevelRelationData> levelRelations = new List<JELevelData.JELevelRelationData>();
	
	public List<JELevelData.JELevelRelationData> extraLevels = new List<JELevelData.JELevelRelationData>();
	
	
	
	/// <summary>
	/// Uses the global levelList, not this instance, and returns the position after the last byte
	/// written.
	/// </summary>
	public int SerializeAllLevels(byte[] data, int startPos) {
		
		startPos = JEDataSerialization.Serialize(data, startPos, GlobalStatistics.levelList.levelRelations.Count);
		
		for(int i=0;i <  GlobalStatistics.levelList.levelRelations.Count;i++)  {
			
			
			
			JELevelData levelData = new JELevelData(GlobalStatistics.levelList.levelRelations[i].levelName);
			
			
			startPos = JEDataSerialization.Serialize(data, startPos, levelData.LevelCompleted);
			startPos = JEDataSerialization.Serialize(data, startPos, levelData.starsAchieved);
			startPos = JEDataSerialization.Serialize(data, startPos, levelData.bestHighScore);
			// Time is stored as an int, with the fraction dropped.
			startPos = JEDataSerialization.Serialize(data, startPos, (int)levelData.bestCompletionTime);
			
		}
		
		
		
		startPos = JEDataSerialization.Serialize(data, startPos, GlobalStatistics.levelList.extraLevels.Count);
		
		for(int i=0;i <  GlobalStatistics.levelList.extraLevels.Count;i++)  {
			
			
			
			JELevelData levelData = new JELevelData(GlobalStatistics.levelList.extraLevels[i].levelName);
			
			
			startPos = JEDataSerialization.Serialize(data, startPos, levelData.LevelCompleted);
			
			
			startPos = JEDataSerialization.Serialize(data, startPos, levelData.starsAchieved);
			startPos = JEDataSerialization.Serialize(data, startPos, levelData.bestHighScore);
			startPos = JEDataSerialization.Serialize(data, startPos, (int)levelData.bestCompletionTime);
			
		}
		
		
		
		return startPos;
		
	}
	
	public int DeSerializeAllLevels(byte[] data, int startPos) {
		
		
		// The count comes from the data and may differ from the list size. Each record is read to
		// keep startPos aligned, but extra records are dropped, and matching is by position, not
		// name.
		int nbr = JEDataSerialization.DeserializeInt(data, ref startPos);
		
		for(int i=0;i < nbr;i++)  {
			bool levelCompleted = JEDataSerialization.DeserializeBool(data, ref startPos);
			int starsAchieved = JEDataSerialization.DeserializeInt(data, ref startPos);
			int bestHighScore = JEDataSerialization.DeserializeInt(data, ref startPos);
			int bestCompletionTime = JEDataSerialization.DeserializeInt(data, ref startPos);
			
			
			
		 	if (GlobalStatistics.levelList.levelRelations.Count > i) {
				JELevelData levelData = new JELevelData(GlobalStatistics.levelList.levelRelations[i].levelName);
				// WriteData overwrites storage, so restored values replace local bests even if
				// they are lower.
				levelData.WriteData(starsAchieved, bestHighScore, levelCompleted, bestCompletionTime);
			}
			
		}
		
		nbr = JEDataSerialization.DeserializeInt(data, ref startPos);
		
		for(int i=0;i < nbr;i++)  {
			bool levelCompleted = JEDataSerialization.DeserializeBool(data, ref startPos);
			
			int starsAchieved = JEDataSerialization.DeserializeInt(data, ref startPos);
			int bestHighScore = JEDataSerialization.DeserializeInt(data, ref startPos);
			int bestCompletionTime = JEDataSerialization.DeserializeInt(data, ref startPos);
			
			
			if (GlobalStatistics.levelList.extraLevels.Count > i) {
				JELevelData levelData = new JELevelData(GlobalStatistics.levelList.extraLevels[i].levelName);
				levelData.WriteData(starsAchieved, bestHighScore, levelCompleted, bestCompletionTime);
			}
			
		}
		
		return startPos;
	}
	
	/// <summary>
	/// Searches only the main list; an out-of-range nextLevelNbr lets the search go on, and null is
	/// returned if nothing fits.
	/// </summary>
	public JELevelData.JELevelRelationData GetNextLevel(string currentLevelName) {
		
		foreach(JELevelData.JELevelRelationData rel in levelRelations) {
			if (rel.levelName == currentLevelName) {
				
				if (rel.nextLevelNbr >=0 && rel.nextLevelNbr < levelRelations.Count) {
					return this.levelRelations[rel.nextLevelNbr];
				}
			}
		}
		
		Debug.Log("No level found to move to! Looking for " + currentLevelName);
		return null;
	}
	
	
	public JELevelData.JELevelRelationData GetCurrentLevel(string currentLevelName) {
		
		// The main list is searched before the extra list, and the first name match wins.
		foreach(JELevelData.JELevelRelationData rel in levelRelations) {
			if (rel.levelName == currentLevelName) {
				
				return rel;
			}
		}
		
		foreach(JELevelData.JELevelRelationData rel in extraLevels) {
			if (rel.levelName == currentLevelName) {
				
				return rel;
			}
		}
		
		Debug.Log("No level found to move to! Looking for " + currentLevelName);
		return null;
	}
	
	
	
	void Awake () {
		// Set in Awake, so other components can use it in their Start.
		GlobalStatistics.levelList = this;
	}
}
