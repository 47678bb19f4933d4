/*
 * Configures a wave's spawn systems at Start: each system with a timer and a matching countdown is
 * reset and disabled, then its timer is reset and enabled with that countdown. The i-th child
 * target generator is bound to the i-th system, given the first child HUD targets as owner and
 * nbrToSpawn[i] targets, or 1 when that entry is absent, before ForceConnection.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Sniper;

public class JEWave : MonoBehaviour {

	public SpawnSystem[] triggerSpawnSystems;
	public float[] countdowns;
	public int[] nbrToSpawn;

	public OnTriggerInteraction activated;
	public OnTriggerInteraction completed;

	public JEWaveManager.WaveGoalBehaviour[] goalScenarios;
	public JEWaveManager.WaveGoalBehaviour[] failScenarios;

	[System.Serializable]
	public class spawnGroup
	{		
		public SpawnSystem system;
		public List<SpawnSystem.SpawnOptions> spawnOptions;
	}
	public List<spawnGroup> spawnSystemes = new List<spawnGroup>();

	void Start ()
	{
		if (triggerSpawnSystems == null)
			return;

		// Passing true includes inactive children, so generators and targets are found even while
		// disabled.
		SniperHUDTargets[] targets = this.gameObject.GetComponentsInChildren<SniperHUDTargets>(true);
		SniperHUDTargets target = null;
		if (targets != null && targets.Length > 0)
			target = targets[0];
		
		SniperHUDTargetGenerator[] generators = this.gameObject.GetComponentsInChildren<SniperHUDTargetGenerator>(true);
		for (int i = 0; i < triggerSpawnSystems.Length; ++i)
		{
			if (triggerSpawnSystems[i].timer != null && i < countdowns.Length)
			{
				triggerSpawnSystems[i].Reset();
				triggerSpawnSystems[i].enabled = false;

				triggerSpawnSystems[i].timer.time = countdowns[i];
				triggerSpawnSystems[i].timer.Reset();
				triggerSpawnSystems[i].timer.enabled = true;
				if (generators != null && generators.Length > i)
				{				
					generators[i].spawnSystem = triggerSpawnSystems[i];
					if (target != null)
						generators[i].owner = target;
					if (nbrToSpawn.Length > i)
						generators[i].totalTargets = nbrToSpawn[i];
					else
						generators[i].totalTargets = 1;

					generators[i].ForceConnection();
				}
			}
		}
	}
}
