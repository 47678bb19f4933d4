/*
 * Steps through ordered waves, checking goals every half second: completed global goals end
 * everything as achieved, any finished global or current-wave fail goal ends it as failed, and
 * completing the current wave's goals advances to the next wave and triggers its activation.
 */
using UnityEngine;
using static Assets.Scripts.System.Common.JERecyclePool;

public class JEWaveManager : MonoBehaviour {

	public abstract class WaveGoalBehaviour : JEResetableMonoObject
	{
		//check if the Goal is comitted
		public abstract bool IsComplete { get; }

		public abstract override void Reset();
		
	}
	
	
	

	public UILabel waveLabel;
	public string[] waveText;

	public OnTriggerInteraction waveChanged;
	public OnTriggerInteraction onWavesComplete;

	public JEWaveManager.WaveGoalBehaviour[] goalScenarios;
	public OnTriggerInteraction onGoalsAchieved;
	public JEWaveManager.WaveGoalBehaviour[] failScenarios;
	public OnTriggerInteraction onFailed;

	public JEWave[] wave;	

	int cWave = 0;
	float cTime = 0;

	/// <summary>
	/// True only when no non-null goal is complete; null entries are ignored.
	/// </summary>
	public static bool AllFailed(JEWaveManager.WaveGoalBehaviour[] goals, bool trueOnEmpty = false)
	{
		if (goals == null || goals.Length == 0)
			return trueOnEmpty;

		bool bAllFailed = true;
		for(int i = 0; i < goals.Length; ++i)
		{
			if (goals[i] != null && goals[i].IsComplete)
				bAllFailed = false;
		}

		return bAllFailed;
	}
	/// <summary>
	/// With useOr one complete goal returns true at once, otherwise every non-null goal must be
	/// complete; an array of only nulls counts as complete.
	/// </summary>
	public static bool AllComplete(JEWaveManager.WaveGoalBehaviour[] goals, bool trueOnEmpty = false, bool useOr = false)
	{
		if (goals == null || goals.Length == 0)
			return trueOnEmpty;

		bool bAllComplete = true;
		for(int i = 0; i < goals.Length; ++i)
		{
			if (goals[i] != null)
			{
				if (goals[i].IsComplete == false)
					bAllComplete = false;
				else if (useOr)
					return true;
			}
		}

		return bAllComplete;
	}
	void OnEnable ()
	{
		cWave = 0;
		SetCurrentWave();
	}


	void OnDisable()
	{
		if (waveLabel != null)
			waveLabel.enabled = false;
	}
	void SetWaveText()
	{
		if (waveLabel != null && waveText != null && cWave < waveText.Length)
		{
			waveLabel.enabled = true;
			waveLabel.text = waveText[cWave];
		}
	}
	void SetCurrentWave()
	{		
		if (wave == null)
			return;

		if (cWave < wave.Length)
		{
			wave[cWave].activated.Trigger();
			SetWaveText();
		}
	}
	
	void Update ()
	{		
		if (cWave >= wave.Length)
			return;

		cTime += Time.deltaTime;
			
		// Success is checked before failure, so it wins when both hold in the same poll.
		if (cTime > 0.5f)
		{
			cTime = 0;
			if (AllComplete(goalScenarios))
			{
				onGoalsAchieved.Trigger();
				this.enabled = false;
				return;
			}
			
			// Fail lists use OR and empty lists never fail.
			if (AllComplete(failScenarios, false, true) || AllComplete(wave[cWave].failScenarios, false, true))
			{
				onFailed.Trigger();
				this.enabled = false;
				return;
			}


			if (AllComplete(wave[cWave].goalScenarios))
			{				
				wave[cWave].completed.Trigger();
				wave[cWave].enabled = false;

                cWave++;

				SetCurrentWave();
			}
		}

		// Reached after the last wave completes; on later frames the check at the top returns
		// early.
		if (cWave >= wave.Length)
		{
			onGoalsAchieved.Trigger();			
		}
	}
}
