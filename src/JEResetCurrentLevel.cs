/*
 * On enable, shows a full-screen ad, counts one level reset, adds the level's play time to the
 * total, saves, then reloads the current level.
 */
using UnityEngine;

public class JEResetCurrentLevel : MonoBehaviour {
	
	private void OnEnable()
	{
		Adunion4Unity.Instance.ShowFullScreenAd("12");
		// 获取当前的关卡
		Assets.Scripts.System.Level.JELevelData.JELevelRelationData outLevel = GlobalStatistics.levelList.GetCurrentLevel(GlobalStatistics.CurrentLevel.name);
		// 总重置次数自动加1
		GlobalStatistics.AllLevelResets++;
		// 添加游戏总时间
		GlobalStatistics.AllGameTime+=(int)GlobalStatistics.CurrentLevel.currentPlayTime;
		// Saves after both counters change, so the stored data includes this reset.
		Assets.Scripts.System.Security.JEDataAccess.Save();
		// 加载当前关卡	
		Application.LoadLevel(outLevel.levelName);
	}
	
}
