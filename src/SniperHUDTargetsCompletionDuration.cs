/*
 * Runs a chain of timed steps once a condition has been reached, firing each step once when enough
 * time has passed. Step durations add up, so each step fires after the sum of its own duration and
 * all earlier ones. ConditionReached starts the clock. ConditionNotReached stops it, sets it to
 * zero and re-arms every step. TimerCompleted must be called each frame, because it also advances
 * the clock.
 */
using UnityEngine;
using System.Collections.Generic;

public class SniperHUDTargetsCompletionDuration : MonoBehaviour
{
	[System.Serializable]
	public class TimerInstance
	{
		public JESoundClip clip;
		public GameObject activate;
		public float duration;
		[HideInInspector]
		public bool happened;
	}

	public List<TimerInstance> timerSteps = new List<TimerInstance>();
	private SniperHUDTargets connected;

	public OnTriggerInteraction conditionReached;
	public OnTriggerInteraction conditionNotReached;
	private bool countdownActive = false;
	private float cTime;

	public void Connect(SniperHUDTargets owner)
	{
		connected = owner;
	}

	public void ConditionReached()
	{
		countdownActive = true;
		conditionReached.Trigger();
	}

	public void ConditionNotReached()
	{
		countdownActive = false;
		cTime = 0.0f;
		foreach (TimerInstance stepTimer in timerSteps)
			stepTimer.happened = false;

		conditionNotReached.Trigger();
	}

	public bool TimerCompleted()
	{
		if (!countdownActive)
			return false;

		float combinedTimers = 0.0f;
		bool completed = true;
		foreach (TimerInstance stepTimer in timerSteps)
		{
			combinedTimers += stepTimer.duration;
			// The test is strict and uses the running sum: with durations 2 and 3, the first step
			// fires once the clock is past 2 s and the second once it is past 5 s.
			if (!stepTimer.happened && combinedTimers < cTime)
			{
				if (stepTimer.activate != null)
					stepTimer.activate.SetActive(true);

				if (stepTimer.clip != null)
					stepTimer.clip.PlayClip();

				stepTimer.happened = true;
			}

			if (!stepTimer.happened)
				completed = false;
		}


		// The clock advances only after the checks, so each call tests the time as it stood at the
		// end of the previous call.
		cTime += Time.deltaTime;

		return completed;

	}
}
