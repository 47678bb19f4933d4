/*
 * When started, closes the current level. It hides the sniper scope, pauses the engine and marks
 * the level completed, then fills result slots 0 to 24. It grades stars from score, play time and
 * wave outcomes, and saves through WriteAllData. The three-star check runs only after the two-star
 * check passes.
 */
using UnityEngine;

public class JELevelComplete : MonoBehaviour {
	public int scoreForTwoStars = 5000;
	public int scoreForThreeStars = 10000;

	public int moneyEarnedOne = 5;
	public int moneyEarnedTwo = 15;
	public int moneyEarnedThree = 55;

	public enum Times {
		DoNotUse = 0,
		PlayTimeMustBeLarger = 1,
		PlayTimeMustBeLess =2
	};
	/// <summary>
	/// DoNotUse makes every time check pass; PlayTimeMustBeLarger needs play time at or above the
	/// threshold; otherwise play time must be at or below it.
	/// </summary>
	public Times timeMode;
	public bool checkOneStarReq;
	public int scoreForOneStar;
	public float timeForOneStar;
	
	public float timeForTwoStars;
	public JEWaveManager.WaveGoalBehaviour[] completedScenariosTwoStars;
	public JEWaveManager.WaveGoalBehaviour[] failedScenariosTwoStars;
		
	public float timeForThreeStars;
	public JEWaveManager.WaveGoalBehaviour[] completedScenariosThreeStars;
	public JEWaveManager.WaveGoalBehaviour[] failedScenariosThreeStars;
	
	
	/// <summary>
	/// Example: PlayTimeMustBeLess with a threshold of 120 and a play time of 95 returns true.
	/// </summary>
	private bool IsTimeReached(float threshold) {
		
		if (this.timeMode == Times.DoNotUse) 
			return true;
		
		if (this.timeMode == Times.PlayTimeMustBeLarger) {
			if (GlobalStatistics.CurrentLevel.currentPlayTime >= threshold) {
				return true;
			}
		} else if ( GlobalStatistics.CurrentLevel.currentPlayTime <= threshold) {
			return true;
		}
		return false;
	}
	
	public void LevelCompleted() {
		
		try {
			// The scope may be absent; any exception is ignored.
			SniperScope.instance.gameObject.SetActive(false);
		} catch (System.Exception) {
		}
		
		JEEnginePause.SystemPaused = true;
		
		if (null == GlobalStatistics.CurrentLevel) {
			// Falls back to data for the loaded scene, so grading and saving can still run.
			GlobalStatistics.CurrentLevel = new Assets.Scripts.System.Level.JELevelData(Application.loadedLevelName);
			Debug.LogError("No Current Level set. Has it not been loaded correctly? This should not happen!");
		}
		
		GlobalStatistics.CurrentLevel.levelRequirments = this;
		
	
		// Must come before WriteAllData, because setting it copies currentPlayTime into
		// completionTime, and WriteAllData uses that value for best time and total game time.
		GlobalStatistics.CurrentLevel.LevelCompleted = true;
		
		try {
			// Missing or null slots are skipped; an exception in one slot ends the loop for the
			// rest.
			for(int i=0;i<25;i++) {
				JELevelSuccessSlotItem item;
				
				if (JELevelSuccessSlotItem.slots.TryGetValue(i, out item)) {
					
					if (null == item)
						continue;
					
					if (null != item.gameObject)
						item.gameObject.SetActive(true);
					
					item.AddScore();
					item.CreateNumberText();
					item.score.text = item.CalculateScore().ToString();
					
				}
				
			}
			
			
		} catch (System.Exception e) {
			Debug.LogError("JELevelSuccessSlotItem " + e.Message);
		}
	
		
		try {
			// The comparison is strict, so a score exactly equal to scoreForOneStar earns nothing.
			// Stars are overwritten with no lower bound, but SaveAllValues ignores a drop below
			// the stored count.
			if (!this.checkOneStarReq || GlobalStatistics.CurrentLevel.currentHighScore > this.scoreForOneStar) {
				if (this.IsTimeReached(this.timeForOneStar))
					GlobalStatistics.CurrentLevel.starsAchieved =1;
			}
			
			// Example: with scoreForTwoStars 5000, a score of 7000 with waves and time satisfied
			// gives 2 stars; 3 stars also need more than 10000.
			if (JEWaveManager.AllComplete(this.completedScenariosTwoStars, true, false) && 
				JEWaveManager.AllFailed(this.failedScenariosTwoStars, true) &&  
				GlobalStatistics.CurrentLevel.currentHighScore > this.scoreForTwoStars &&
				this.IsTimeReached(this.timeForTwoStars)) {
				
				GlobalStatistics.CurrentLevel.starsAchieved =2;
				
				if (JEWaveManager.AllComplete(this.completedScenariosThreeStars, true, false) && 
					JEWaveManager.AllFailed(this.failedScenariosThreeStars, true) && 
					GlobalStatistics.CurrentLevel.currentHighScore > this.scoreForThreeStars &&
					this.IsTimeReached(this.timeForThreeStars)) {
					
					GlobalStatistics.CurrentLevel.starsAchieved =3;
				}
			}
			
		} catch (System.Exception e) {
			// The fallback ignores time and wave outcomes and grades on score alone.
			Debug.LogError("Using fallback star assignment due to " + e.Message);
			if (GlobalStatistics.CurrentLevel.currentHighScore > this.scoreForOneStar)
					GlobalStatistics.CurrentLevel.starsAchieved =1;
			
			if (GlobalStatistics.CurrentLevel.currentHighScore > this.scoreForTwoStars)
					GlobalStatistics.CurrentLevel.starsAchieved =2;
			
			if (GlobalStatistics.CurrentLevel.currentHighScore > this.scoreForThreeStars)
					GlobalStatistics.CurrentLevel.starsAchieved =3;					
		}
	
		// The level's record keeps the new stars, best score and best time.
		GlobalStatistics.CurrentLevel.WriteAllData(this.timeMode != Times.PlayTimeMustBeLarger);
	}
	// Use this for initialization
	void Start () {
		// Runs completion as soon as this component starts.
		this.LevelCompleted();
	}
	
}
