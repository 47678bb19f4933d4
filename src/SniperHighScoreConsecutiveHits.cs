/*
 * Tracks an unbroken run of hits on one target type and hit zone. When the run reaches
 * consecutiveHits, it queues hitScoreBonus, spawns a copy of an effect object that is destroyed
 * after 30 seconds, and ignores hits for timeout seconds. GetTurnScore hands out the queued bonus
 * once and then clears it.
 */
using UnityEngine;

public class SniperHighScoreConsecutiveHits : MonoBehaviour
{
	public int consecutiveHits;
	private int cHits;
	public Globals.TargetType targetType;
	public Globals.HitZones hitZone;
	public float hitScoreBonus;
	public float hitScoreModifier = 1.0f;
	public float timeout = 1.0f;
	private float cTimeout;
	public bool inEffect;
	public GameObject activitateOnTargetReached;
	private GameObject newActivation;

	private int tempScore;

	void Start()
	{

	}

    public int GetTurnScore()
    {
        int turnScore = tempScore;
        tempScore = 0;
        return turnScore;
    }

	public void AddHit(GlobalStatistics.HitDescriptor hit)
	{
		if (inEffect)
			return;

		// Any hit on another target type or zone breaks the run and sets the count back to zero.
		if (targetType != hit.TargetType || hitZone != hit.HitZone)
		{
			cHits = 0;
			return;
		}

		cHits++;

		// The bonus fires on the exact count: with consecutiveHits at 3, it comes on the third
		// matching hit.
		if (cHits == consecutiveHits)
		{
			tempScore = (int)hitScoreBonus;
			inEffect = true;
			cTimeout = timeout;

			if (activitateOnTargetReached != null)
			{
				newActivation = Instantiate(activitateOnTargetReached);
				newActivation.transform.parent = activitateOnTargetReached.transform.parent;
				newActivation.SetActive(true);

				Destroy(newActivation, 30);
			}
		}
	}

	void Update()
	{
		if (inEffect)
		{
			// Once the timeout expires, the run starts again from zero and the spawned effect is
			// hidden.
			if (cTimeout <= 0)
			{
				cHits = 0;
				inEffect = false;

				if (newActivation != null)
				{
					newActivation.SetActive(false);
				}
			}

			cTimeout -= Time.deltaTime;
		}
	}
}
