/*
 * Wave goal that completes once the current level's accumulated score is above highscoreThreshold,
 * and fires onComplete at that moment. Initialize clears the flag, and Reset does nothing.
 */
using UnityEngine;

using Assets.Scripts.System.Common;

public class SniperHighscoreCondition : JEWaveManager.WaveGoalBehaviour
{
	private bool completed;	
	public OnTriggerInteraction onComplete;
	public int highscoreThreshold = 1000;
	
	public override void Reset()
	{

	}

	public override bool IsComplete
	{
		get
		{
			return completed;
		}
	}

	public void Initialize()
	{
		completed = false;
	}

	void Start()
	{
		Reset();
	}

	void Update()
	{
		// With no current level, the check simply waits for a later frame.
		if (GlobalStatistics.CurrentLevel == null)
			return;

		// onComplete fires once, when the threshold is first passed.
		if (!completed && GlobalStatistics.CurrentLevel.currentHighScore > highscoreThreshold)
		{
			completed = true;
			onComplete.Trigger();
		}
	}
}
