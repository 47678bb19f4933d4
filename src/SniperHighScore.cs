/*
 * Scores kills by polling the global hit and death lists every frame. Start builds a lookup from
 * target type and exact type to a score entry, and gathers the child components that award
 * consecutive-hit and kills-over-time bonuses. Update handles only the entries added since the
 * previous frame. It adds each base kill score to highscore, passes each new hit and death to the
 * bonus components, writes every award back onto its descriptor, and adds the frame's total to the
 * current level's score.
 */
using UnityEngine;
using System.Collections.Generic;

public class SniperHighScore : MonoBehaviour
{
	private List<SniperHighScoreConsecutiveHits> consecutiveHits = new List<SniperHighScoreConsecutiveHits>();
	private List<SniperHighScoreKillsOverTime> consecutiveKills = new List<SniperHighScoreKillsOverTime>();

	/// <summary>
	/// These hold how many entries of each global list have already been consumed. Update reads
	/// only from these indices up to the current Count.
	/// </summary>
	private int lastDeaths;
	private int lastHits;

	public int highscore;
	public UILabel highscoreLabel;

	[System.Serializable]
	public class ScoreInstance
	{
		public Globals.TargetType targetType;
		public Globals.TargetExactType targetExactType;
		public float score;
	}

	public List<ScoreInstance> scoreList = new List<ScoreInstance>();

	private float turnModifier = 1.0f;
	private float scoreModifierTotal = 1.0f;
	private Dictionary<Globals.TargetType, Dictionary<Globals.TargetExactType, ScoreInstance>> scoreDictionary = new Dictionary<Globals.TargetType, Dictionary<Globals.TargetExactType, ScoreInstance>>();
	private int turnScore;

	void Start()
	{
		consecutiveHits.AddRange(gameObject.GetComponentsInChildren<SniperHighScoreConsecutiveHits>(true));
		consecutiveKills.AddRange(gameObject.GetComponentsInChildren<SniperHighScoreKillsOverTime>(true));

		for (int i = 0; i < scoreList.Count; i++)
		{
			var instance = scoreList[i];

			// A second entry for the same type pair is logged as an error and skipped, so the
			// first definition wins.
			if (GetScore(new GlobalStatistics.DeathDescriptor(instance.targetType, Globals.DeathType.None, instance.targetExactType)) == null)
			{
				Dictionary<Globals.TargetExactType, ScoreInstance> dict;
				if (!scoreDictionary.TryGetValue(scoreList[i].targetType, out dict))
				{
					dict = new Dictionary<Globals.TargetExactType, ScoreInstance>();
					scoreDictionary.Add(instance.targetType, dict);
				}

				dict.Add(instance.targetExactType, instance);
			}
			else
			{
				Debug.LogError("Added more than one highscore definition regarding the " + instance.targetType.ToString() + instance.targetExactType.ToString());
			}
		}
	}

	/// <summary>
	/// Returns null when either the target type or the exact type has no entry.
	/// </summary>
	public ScoreInstance GetScore(GlobalStatistics.DeathDescriptor descriptor)
	{
		ScoreInstance inst = null;
		Dictionary<Globals.TargetExactType, ScoreInstance> dict;
		if (scoreDictionary.TryGetValue(descriptor.TargetType, out dict))
			dict.TryGetValue(descriptor.TargetExactType, out inst);

		return inst;
	}

	void Update()
	{
		// turnScore is cleared every frame and collects only this frame's base scores and bonuses.
		turnScore = 0;
		turnModifier = 1.0f;

		int newHits = GlobalStatistics.HitDescriptors.Count - lastHits;
		int newDeaths = GlobalStatistics.AllDeathDescriptors.Count - lastDeaths;

        int zombieCount = 0;
		if (newDeaths > 0)
		{
			// Example: with lastDeaths 3 and Count 5, only indices 3 and 4 are scored.
			for (int i = lastDeaths; i < GlobalStatistics.AllDeathDescriptors.Count; i++)
			{
                if (GlobalStatistics.AllDeathDescriptors[i].TargetType == Globals.TargetType.Zombie) zombieCount += 1;
				var score = GetScore(GlobalStatistics.AllDeathDescriptors[i]);
				if (score != null)
				{
					// highscore receives only base scores, while bonuses go into turnScore and the
					// descriptors. The label can therefore show less than the level total. The
					// float score is truncated, so 12.7 adds 12.
					highscore += (int)score.score;
					turnScore += (int)score.score;

					GlobalStatistics.AllDeathDescriptors[i].score += (int)score.score;
				}

				// Kill bonuses are checked for every new death, including deaths that have no
				// score entry.
				CheckKills(GlobalStatistics.AllDeathDescriptors[i]);
			}

			lastDeaths = GlobalStatistics.AllDeathDescriptors.Count;
		}

		if (newHits > 0)
		{
			for (int i = lastHits; i < GlobalStatistics.HitDescriptors.Count; i++)
			{
				CheckHits(GlobalStatistics.HitDescriptors[i]);
			}

			lastHits = GlobalStatistics.HitDescriptors.Count;
		}

		if (highscoreLabel != null)
		{
			highscoreLabel.text = highscore.ToString();
		}

		if (GlobalStatistics.CurrentLevel != null)
        {
			// The level total gets turnScore, which includes this frame's bonuses.
			GlobalStatistics.CurrentLevel.currentHighScore += turnScore;
        }
	}

	/// <summary>
	/// Each bonus component takes the hit, and then its pending bonus is read and cleared, so a
	/// bonus is counted only once.
	/// </summary>
	private void CheckHits(GlobalStatistics.HitDescriptor hit)
	{
		for (int i = 0; i < consecutiveHits.Count; i++)
		{
			consecutiveHits[i].AddHit(hit);
			int bonus = consecutiveHits[i].GetTurnScore();

			hit.score += bonus;
			this.turnScore += bonus;
		}
	}

	private void CheckKills(GlobalStatistics.DeathDescriptor death)
	{
		for (int i = 0; i < consecutiveKills.Count; i++)
		{
			consecutiveKills[i].AddKill(death);
			int bonus = consecutiveKills[i].GetTurnScore();

			this.turnScore += bonus;
			death.score += bonus;
		}
	}
}
