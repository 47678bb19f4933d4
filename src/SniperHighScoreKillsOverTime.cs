/*
 * Awards hitScoreBonus when nbrkillsGoal matching kills fall inside a window of timeFromFirstKill
 * seconds that opens at the first kill. After awarding, it activates an object and ignores kills
 * for timeout seconds. Update runs down both timers. A kill that arrives after the window has
 * expired opens a new window and resets the count.
 */
using UnityEngine;

public class SniperHighScoreKillsOverTime : MonoBehaviour
{
	public int nbrkillsGoal;
	private int nbrkills;
	public float timeFromFirstKill;
	private float cKillTimer;
	public Globals.DeathType deathType;
	public Globals.TargetType targetType;
	public float hitScoreBonus;
	[Range(0, 2)]
	public float hitScoreModifier = 1.0f;
	public float timeout = 1.0f;
	private float cTimeout;
	public bool inEffect;
	public GameObject activitateOnTargetReached;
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


	public void AddKill(GlobalStatistics.DeathDescriptor death)
	{
        if (death.TargetType != targetType)
			return;

        // A deathType of None accepts every death type.
        if (deathType != Globals.DeathType.None && deathType != death.DeathType)
			return;

		if (inEffect)
			return;

		// Example: with a goal of 3 and a 5-second window, kills at 0, 2 and 4 seconds pay out.
		// With kills at 0, 2 and 6 seconds, the third kill opens a new window with a count of 1.
		if (cKillTimer <= 0)
		{		
			cKillTimer = timeFromFirstKill;
			nbrkills = 0;
		}

		nbrkills++;

		if (nbrkills == nbrkillsGoal)
		{
			tempScore = (int)hitScoreBonus;
			inEffect = true;
			cTimeout = timeout;

			if (activitateOnTargetReached != null)
				activitateOnTargetReached.SetActive(true);
		}
	}

	void Update()
	{
		if (inEffect)
		{
			if (cTimeout <= 0)
			{
				inEffect = false;
				nbrkills = 0;

				if (activitateOnTargetReached != null)
					activitateOnTargetReached.SetActive(false);
			}

			cTimeout -= Time.deltaTime;
		}

		if (cKillTimer >= 0)
		{
			cKillTimer -= Time.deltaTime;
		}
	}
}
