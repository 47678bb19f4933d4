/*
 * Spawns enemies from recycle pools around this object and counts how many are alive. Each Update
 * first runs Spawn on every SpawnOptions entry that has not completed, each with its own time
 * window, timer and cap. It then spawns the system's own spawnObject every spawnFrequency seconds.
 * Four counters rise on each spawn and fall in the OnZombieDestroy handlers: static totalAlive,
 * SpawnManager.aliveZombies, this system's count and each option's count. The spawned object's
 * ActionBase raises those handlers. Separately, FindNewTarget looks for the closest free target
 * every 5 seconds for HasTarget and GetBestLocationToWalkTo. Start must run first: it builds the
 * pools, chains the options and resets the timers.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Sniper;
using static Assets.Scripts.System.Common.JERecyclePool;
using Assets.Scripts.System.Common;
using UnityEngine;

public class SpawnSystem : JEResetableMonoObject 
{
	/// <summary>
	/// Shared by every spawn system; Update stops all of them when the adaptive quality limits see
	/// too many alive.
	/// </summary>
	public static int totalAlive;

	public float spawnFrequency = 10;
	public int nbrToSpawn = 1;
	[System.Serializable]
	public class SpawnLocationWithSearchPath
	{
		public GameObject positionAndRotation;
		public bool isIdle;
		public AnimationClip[] idleAnimationClips;
		public SearchPath searchPath;
		public float spawnRadius;
	}

	[System.Serializable]
	public class SpawnOptions
	{
		/// <summary>
		/// Reset restores initalTimePassed, so a start value of 8 with frequency 10 spawns after 2
		/// seconds inside the window.
		/// </summary>
		public float timePassed;
		public float initalTimePassed;
		[HideInInspector]
		public bool hasCompleted;
		/// <summary>
		/// When linked, timeEnd is read as a duration: if the previous window ends at 30 and
		/// timeEnd is 20, this window runs from 30 to 50.
		/// </summary>
		public bool linkedToPrevious;
		public float timeStart;
		public float timeEnd;
		public bool useTimeActivation = true;
		public float spawnRadius;

		public float spawnFrequency = 10;
		public int nbrToSpawn = 1;
		
		public int spawned;
		public GameObject spawnObject;
		/// <summary>
		/// 0 means no cap here, because every check also requires maxAlive &gt; 0.
		/// </summary>
		public int maxAlive;
		[HideInInspector]
		public int aliveZombies;
		JERecyclePool zombiePool;
		[HideInInspector]
		public  SpawnSystem owner;
		
		
		/// <summary>
		/// Must be called in list order, as Start does, so lastSo.timeEnd is already final.
		/// </summary>
		public void Init(SpawnSystem owner, SpawnOptions lastSo)
		{
			if (linkedToPrevious)
			{
				if (lastSo != null)
				{
					timeStart = lastSo.timeEnd;
					timeEnd += timeStart;
				}
				else
				if (timeStart < 0)
				{
					timeStart = 0;
				}
			}

			zombiePool = JERecyclePool.CreateRecyclePool(spawnObject, false);
			this.owner = owner;
		}
		
		public void Reset()
		{
			spawned = 0;
			timePassed = initalTimePassed;
			hasCompleted = false;
		}
		
		/// <summary>
		/// Unhooks both death handlers so a pooled object reused later does not carry them. It then
		/// returns the top parent to the pool and lowers all four counters.
		/// </summary>
		public void OnZombieDestroy(GameObject zombie)
		{
			ActionBase actionObject;
			Globals.GetActionOnObject(zombie, out actionObject);
			
			if (owner.OnZombieDeathEvent != null)
			{
				actionObject.OnDeathEvent -= owner.OnZombieDeathEvent;
			}
			
			actionObject.OnDeathEventDestroy -= OnZombieDestroy;
			
			GameObject top = Globals.GetTopParent(zombie);
			zombiePool.Destroy(top);
			aliveZombies--;
			totalAlive--;
			owner.aliveZombies--;
			SpawnManager.aliveZombies--;
		
		}
		
		public void Spawn()
		{
			// Outside the window the timer does not advance. After timeEnd the option is marked
			// complete so Update skips it; before timeStart it stays pending.
			if (useTimeActivation)
			{
				if (owner.totalTime >= timeStart && owner.totalTime <= timeEnd)
				{}
				else
				{
					if (owner.totalTime > timeEnd)
					{
						hasCompleted = true;
					}
					else
					{
						hasCompleted = false;		
					}
					return;
				}
			}
			
			timePassed += Time.deltaTime;
			// The owner check here repeats the one above it; any full cap, or a timer below
			// spawnFrequency, skips the whole batch.
			if (timePassed < spawnFrequency ||
				SpawnManager.aliveZombies >= SpawnManager.maxAlive && SpawnManager.maxAlive > 0 ||
				(owner.aliveZombies >= owner.maxAlive && owner.maxAlive > 0) ||
				(owner.aliveZombies >= owner.maxAlive && owner.maxAlive > 0) ||
				(aliveZombies >= maxAlive && maxAlive > 0)
)
				return;

			if (nbrToSpawn <= 0)
				nbrToSpawn = 1;
			
			for (int i = 0; i < nbrToSpawn; i++)
			{
				// Caps are checked again before each spawn in the batch, because the counters rise
				// inside this loop.
				if(
				(owner.aliveZombies >= owner.maxAlive && owner.maxAlive > 0) ||
				(SpawnManager.aliveZombies >= SpawnManager.maxAlive && SpawnManager.maxAlive > 0) ||
				(aliveZombies >= maxAlive && maxAlive > 0)
				)
					return;
				
				
				// Tries random points within spawnRadius of the owner. For example, a circle point
				// (0.5, 0) with a factor of 0.4 and radius 10 gives an offset of 2 along x. After
				// 10 blocked or occupied points the call ends with timePassed unchanged, so it
				// retries next frame.
				Vector3 position = new Vector3();
				int nbrTries = 0;
				do
				{
					Vector2 randomCircle = UnityEngine.Random.insideUnitCircle;
					Vector3 finalPosition = new Vector3(randomCircle.x, 0.0f, randomCircle.y);
						
					Vector3 newPos = finalPosition * spawnRadius * UnityEngine.Random.Range(0.0f, 1.0f);
					position = Vector3.zero;
					position += owner.gameObject.transform.position + newPos;
					position.y = Globals.SampleHeight(position);
					
						
					if (nbrTries >= 10) 
						return;
					
					nbrTries++;
				} while (GridManager.IsLocationBlocked(position) || GridManager.IsLocationOccupied(position));
				
			
				
				GameObject zombieItem = zombiePool.Create(position, owner.gameObject.transform.rotation, -1);
				
				
				// Faces lookatOnSpawn on the horizontal plane; otherwise it adds a random yaw to
				// the owner's rotation.
				if (owner.lookatOnSpawn != null)
				{
					Vector3 lookAt = owner.lookatOnSpawn.transform.position - zombieItem.transform.position;
					lookAt.y = 0;
					zombieItem.transform.rotation = Quaternion.LookRotation(lookAt);
				}
				else
				{
					zombieItem.transform.rotation *= Quaternion.Euler(0.0f, UnityEngine.Random.Range(0.0f, 360.0f), 0.0f);
				}
				
				if (!zombieItem.activeSelf)
				{
					Debug.LogError("THe just spawned zombie was not active on creation!");
				}
				
				zombieItem.SetActive(true);
				timePassed = 0;
				spawned++;
				aliveZombies++;
				SpawnManager.aliveZombies++;
				owner.aliveZombies++;
				totalAlive++;
				
				EnemyAttack enemyAttack = null;
				AttackBase attack;
				Globals.GetAttackOnObject(zombieItem, out attack);
				enemyAttack = attack as EnemyAttack;
				if (enemyAttack != null)
				{
					// If the attack component sits on a child, that child is pulled back to its
					// parent's origin.
					if (enemyAttack.gameObject != zombieItem)
					{
						enemyAttack.gameObject.transform.localPosition = Vector3.zero;
					}
					enemyAttack.SetupSimulation();
					enemyAttack.SetSpawnSystem(owner);
						
					ActionBase actionObject;
					Globals.GetActionOnObject(zombieItem, out actionObject);
					if (owner.OnZombieDeathEvent != null)
					{
						// Removing before adding keeps exactly one subscription when a pooled
						// object comes back.
						actionObject.OnDeathEvent -= owner.OnZombieDeathEvent;
						actionObject.OnDeathEvent += owner.OnZombieDeathEvent;
					}
					actionObject.OnDeathEventDestroy -= OnZombieDestroy;
					actionObject.OnDeathEventDestroy += OnZombieDestroy;
						
					if (owner.paths.Length > 0)
					{
						// The integer Range excludes its maximum, so any path index is valid, and
						// each enemy gets its own copy of the path.
						int random = UnityEngine.Random.Range(0, owner.paths.Length);
						enemyAttack.searchPath = owner.paths[random].path.Copy();
					}
					
					if (owner.targetGenerator != null)
					{
						SniperHUDTargetObject topTarget =  owner.targetGenerator.GenerateTarget();
						topTarget.AttachToGameObject(enemyAttack.gameObject);
					}
				}
				else
				{
					Debug.LogError(owner.gameObject.name + " did not spawn an enemy.");
				}
			}
		}
	}
	
	public SniperHUDTimer timer;
	public SearchPath[] paths;
	public List<SpawnOptions> spawnOptions = new List<SpawnOptions>();

	public GameObject spawnObject;
	public GameObject lookatOnSpawn;

	public SniperHUDTargetGenerator targetGenerator;
	public float spawnRadius;

	/// <summary>
	/// 0 means the system's own spawning has no total limit.
	/// </summary>
	[HideInInspector]
	public int spawnMax;
	[HideInInspector]
	public int spawned  = 0;
	
	public float timePassed;
	
	int aliveZombies = 0;

	/// <summary>
	/// Start copies the inspector value of timePassed here, so Reset can restore it.
	/// </summary>
	float initalTimePassed;
	[HideInInspector]
	public float totalTime = 0;
	int targetTypes;
	
	JERecyclePool zombiePool;
	bool started = false;
	
	public Globals.TargetType[] TargetTypes;
	
	/// <summary>
	/// Seconds since the last target search; Start sets it to 5 so the first call searches at once.
	/// </summary>
	float lastTime = 0;

	/// <summary>
	/// Unlike the options, Update has no &gt; 0 guard here, so 0 stops the system's own spawning.
	/// </summary>
	public int maxAlive = 2;

	GridManager.SphereObject closestTargetSphere = null;
	HealthBase targetHealth = null;
	
	/// <summary>
	/// Reused buffer that GridManager.BetterTargets fills on each search.
	/// </summary>
	BetterList<GridManager.SphereObject> targets = new BetterList<GridManager.SphereObject>();

	public bool HasTarget()
	{
		FindNewTarget();
		return closestTargetSphere != null && closestTargetSphere.gameObject != null;
	}
	
	
	void FindNewTarget()
	{
		// Searches only every 5 seconds, and only when the current target is gone, has no health
		// or is dead. A search that finds nothing keeps the old target and resets the wait.
		if (lastTime > 5f)
		{
			if (!(closestTargetSphere != null && closestTargetSphere.gameObject != null) || targetHealth == null || targetHealth.IsDead)
			{
				lastTime = 0;
				GridManager.BetterTargets(targetTypes, targets);
				GridManager.SphereObject closestTargetSphere = GridManager.FindClosestInRangeFree(targets, this.gameObject, 1000000);
				if (closestTargetSphere != null)
				{
					this.closestTargetSphere = closestTargetSphere;	
					targetHealth = null;
					if (closestTargetSphere != null)
						Globals.GetHealthOnObject(this.closestTargetSphere.gameObject, out targetHealth);
					
				}
			}
		}
	}
	public override void Reset ()
	{
		spawned = 0;
		// Before Start, initalTimePassed has not been captured, so the inspector value is left
		// alone.
		if (started)
			timePassed = initalTimePassed;
		totalTime = 0;
		
		foreach (SpawnOptions so in spawnOptions)
		{
			so.Reset();
		}
	}

	public ActionBase GetActions()
	{
		return closestTargetSphere.GetActions();
	}
	
	/// <summary>
	/// Without a target it logs and returns the world origin.
	/// </summary>
	public Vector3 GetBestLocationToWalkTo()
	{
		if ( closestTargetSphere != null && closestTargetSphere.gameObject != null )
		{
			return closestTargetSphere.gameObject.transform.position;
		}
		else
		{
			Debug.Log ("SpawnSystem " + gameObject.name + " returns 0 position");
			return new Vector3(0, 0, 0);
		}
	}

	void Start()
	{
		lastTime = 5f;
		started = true;
		// Turns the TargetTypes list into the bit mask used by GridManager.BetterTargets.
		targetTypes = Globals.SetupBits(TargetTypes);
		if (spawnObject != null)
			zombiePool = JERecyclePool.CreateRecyclePool (spawnObject, false);
	

		
		
		initalTimePassed = timePassed;
		
		SpawnOptions lastSo = null;
		foreach (SpawnOptions so in spawnOptions)
		{
			so.Init(this, lastSo);
			lastSo = so;
		}
		
		Reset();
	}

	public ActionBase.Notification OnZombieDeathEvent;

	
	/// <summary>
	/// Same cleanup as the option handler, but it lowers only this system's counters and the two
	/// shared ones.
	/// </summary>
	public void OnZombieDestroy(GameObject zombie)
	{
		ActionBase actionObject;
		Globals.GetActionOnObject(zombie, out actionObject);
		
		if (OnZombieDeathEvent != null)
		{
			actionObject.OnDeathEvent -= OnZombieDeathEvent;
		}

			
				actionObject.OnDeathEventDestroy -= OnZombieDestroy;

		GameObject top = Globals.GetTopParent(zombie);
		zombiePool.Destroy(top);
		aliveZombies--;
		SpawnManager.aliveZombies--;
		totalAlive--;
	}
	void Update()
	{
		// While paused nothing advances, including totalTime, so time windows pause too.
		if (JEEnginePause.SystemPaused)
			return;

		// With the small limit, 6 alive stops every system; with the medium limit, 10 does.
		if (JEAutoAdaptiveQualitySettings.limitSpawnSystemsSmall && totalAlive > 5)
			return;
		if (JEAutoAdaptiveQualitySettings.limitSpawnSystemsMedium && totalAlive >= 10)
			return;
		totalTime += Time.deltaTime;

		lastTime += Time.deltaTime;
		
		// Stays true only if every option has completed or the list is empty.
		bool spawnCompleted = true;
		foreach (SpawnOptions so in spawnOptions)
		{
			if (so.hasCompleted == false)
			{
				so.Spawn();
				spawnCompleted = false;
			}
		}
		
		// spawned counts only the system's own spawns. The component disables itself only once the
		// options are also done.
		if (spawnMax != 0 && spawned >= spawnMax)
		{
			if (spawnCompleted)
				enabled = false;	
			return;
		}
		
		FindNewTarget();
		
		timePassed += Time.deltaTime;
		if (timePassed < spawnFrequency ||
			aliveZombies >= maxAlive  ||
			SpawnManager.aliveZombies >= SpawnManager.maxAlive && SpawnManager.maxAlive > 0)
			return;
		
		if (spawnObject == null)
		{
			return ;
		}
		
		Vector3 position = new Vector3();
		int nbrTries = 0;
		do
		{
			Vector2 randomCircle = UnityEngine.Random.insideUnitCircle;
			Vector3 finalPosition = new Vector3(randomCircle.x, 0.0f, randomCircle.y);
				
			Vector3 newPos = finalPosition * spawnRadius * UnityEngine.Random.Range(0.0f, 1.0f);
			position = Vector3.zero;
			position += gameObject.transform.position + newPos;
			position.y = Globals.SampleHeight(position);
			
				
			if (nbrTries >= 10) 
				return;
			
			nbrTries++;
		} while (GridManager.IsLocationBlocked(position) || GridManager.IsLocationOccupied(position));
		
	
		
		// Timers and counters update only after an object is actually placed.
		GameObject zombieItem = zombiePool.Create(position, gameObject.transform.rotation, -1);
		
		
		if (lookatOnSpawn != null)
		{
			Vector3 lookAt = lookatOnSpawn.transform.position - zombieItem.transform.position;
			lookAt.y = 0;
			zombieItem.transform.rotation = Quaternion.LookRotation(lookAt);
		}
		else
		{
			zombieItem.transform.rotation *= Quaternion.Euler(0.0f, UnityEngine.Random.Range(0.0f, 360.0f), 0.0f);
		}
		
		if (!zombieItem.activeSelf)
		{
			Debug.LogError("THe just spawned zombie was not active on creation!");
		}
		
		zombieItem.SetActive(true);
		timePassed = 0;
		spawned++;
		aliveZombies++;
		SpawnManager.aliveZombies++;
		totalAlive++;
		
		AttackBase attack;
		Globals.GetAttackOnObject(zombieItem, out attack);
		EnemyAttack enemyAttack = attack as EnemyAttack;
		if (enemyAttack != null)
		{
			if (enemyAttack.gameObject != zombieItem)
			{
				enemyAttack.gameObject.transform.localPosition = Vector3.zero;
			}
			enemyAttack.SetupSimulation();
			enemyAttack.SetSpawnSystem(this);
				
			ActionBase actionObject;
			Globals.GetActionOnObject(zombieItem, out actionObject);
			if (OnZombieDeathEvent != null)
			{
				actionObject.OnDeathEvent -= OnZombieDeathEvent;
				actionObject.OnDeathEvent += OnZombieDeathEvent;
			}
			
			actionObject.OnDeathEventDestroy -= OnZombieDestroy;
			actionObject.OnDeathEventDestroy += OnZombieDestroy;

			if (paths.Length > 0)
			{
				int random = UnityEngine.Random.Range(0, paths.Length);
				enemyAttack.searchPath = paths[random].path.Copy();
			}
			
			if (targetGenerator != null)
			{
				SniperHUDTargetObject topTarget =  targetGenerator.GenerateTarget();
				topTarget.AttachToGameObject(enemyAttack.gameObject);
			}
		}
	}
}
