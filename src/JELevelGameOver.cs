/*
 * When started, records a game over: it counts it, adds the run's play time to the global total,
 * fires levelUp if the run levelled up, saves data, and shows the run's coins and XP.
 */
using UnityEngine;

public class JELevelGameOver : MonoBehaviour {
	
	public UILabel xpCollected;
	public UILabel coinsCollected;
	
	public OnTriggerInteraction levelUp;
	
	// Use this for initialization
	void Start () {
		GlobalStatistics.AllLevelsGameOver++;
		GlobalStatistics.AllGameTime += (int)GlobalStatistics.CurrentLevel.currentPlayTime;
		
		if (GlobalStatistics.CurrentLevel.levelUp) 
			OnTriggerExtensions.Trigger(this.levelUp);
			
		
		Assets.Scripts.System.Security.JEDataAccess.Save();
			
		coinsCollected.text = GlobalStatistics.CurrentLevel.CoinsCollected.ToString();
		xpCollected.text = GlobalStatistics.CurrentLevel.xpCollected.ToString();
	}
	
}
