/*
 * Drives a human agent on the grid that wanders, flees from nearby enemies and spends or regains
 * stamina. Start moves it to a free cell, registers it with GridManager and routes both goal
 * events to ReachedDestination. Each frame Update first yields to the POIController, then searches
 * for the closest enemy every few frames. With a target it keeps the scared timer full and paths
 * away; without one it may attack, idle, head to positionToHold or wander. UpdatePath then chooses
 * the running, out-of-breath or walking gait from stamina and the recovery flags.
 */
using UnityEngine;

public class HumanBase : WalkBase {
	private int lastGridPositionX;
	private int lastGridPositionY;
	
	/// <summary>
	/// Seconds left of being scared. Update refills it to scaredTime on every frame with a target
	/// and counts it down to 0 otherwise. Attacking resumes only at 0, and the out-of-breath gait
	/// needs it above 0.
	/// </summary>
	private float scaredTimeOut;
	
	public AnimationClip idleClip;
	public AnimationClip walkClip;
	public AnimationClip outOfBreathClip;
	public AnimationClip runClip;
	public AnimationClip fallClip;

	private bool holdPosition;
	private Vector3 positionToHold;

	[HideInInspector]
	public bool updateViaController = false;
	public float walkingSpeed = 1f;
	public float runningSpeed = 5f;
	public float maxIdleTime = 5f;
	public float sightRange = 5f;
	public float maxStamina = 100f;
	public float outOfBreathTime = 2.5f;
	public float scaredTime = 2.55f;

	private float cOutOfBreath;
	public GameObject target;
	private float cStamina;
	private float idleTime = 0;
	private bool overrideAttack = false;
	private HumanAttack humanAttack;
	private HealthBase healthBase;
	private int frameCount = 0;
	private bool forceRun;
	private bool recovering;
	
	private POIController poiController;
	
	private bool fallen = false;

	/// <summary>
	/// Setting true stores the current GoalLocation as positionToHold. Update walks back there
	/// whenever the agent stops away from that grid square.
	/// </summary>
	public bool HoldTargetPosition { get { return holdPosition; } 
		set { 
			holdPosition = value; 
			if(holdPosition) {
				positionToHold = GoalLocation;
			}
		}
	}

	public float CurrentStamina { get { return cStamina; } }
	public POIController POIController { get { return poiController; } }
	
	// Use this for initialization
	void Start ()
	{
		cStamina = maxStamina;
		cOutOfBreath = outOfBreathTime;
		GoalReachedEvent +=ReachedDestination;
		GoalNotReachedEvent +=ReachedDestination;
		gameObject.GetComponent<Animation> ().Play (walkClip.name, PlayMode.StopAll);
			
		// Steps the spawn point one GridSpacing along +x until the cell is free, before the agent
		// registers itself there.
		while (GridManager.IsLocationBlocked (transform.position)) {
			transform.position += new Vector3 (Globals.GridSpacing, 0, 0);
		}
		
		GridManager.Singleton.AddGameObjectToLocation (gameObject.transform.position, gameObject);
		GridManager.AddObject (Globals.TargetType.Human, gameObject, sizeRadius);
		humanAttack = gameObject.GetComponent<HumanAttack> ();
		healthBase = gameObject.GetComponent<HealthBase>();
		poiController = new POIController(this);
	}
	
	/// <summary>
	/// Each push drains stamina by strength and interrupts any attack. For example, 100 stamina
	/// pushed with 120 drops to -20, which sets fallen and plays the fall clip. While fallen,
	/// Update skips the enemy search, and only the walking branch of UpdatePath clears the flag.
	/// </summary>
	public void Push(float strength, Vector3 direction) {
		cStamina-=strength;
		
		if(humanAttack != null) {
			humanAttack.StopAttacking();
		}
		
		if(cStamina <= 0) {
			fallen = true;
			gameObject.GetComponent<Animation> ().CrossFade(fallClip.name, 0.1f);	
		}
	}

	void OnDisable() {
		GridManager.Singleton.RemoveGameObjectOnLocation(gameObject.transform.position, gameObject);
		GridManager.RemoveObject(GridManager.Human, gameObject);
	}

	// Update is called once per frame
	void Update ()
	{
		poiController.UpdatePOI(walkingSpeed, walkClip.name);
		if(poiController.POIStatus == Globals.POIStatus.Using) {
			return;
		}
		
		// We just run through here every few frames for better performance
		BetterList<GridManager.SphereObject> targetSpheres = new BetterList<GridManager.SphereObject> ();
		// Right after a reset frameCount is 1, so the search runs on every sixth frame. While
		// fallen the count keeps rising and the search waits.
		if (frameCount > 5 && !fallen) {
			// Records whether there was no target before the search. An enemy spotted while
			// standing still then gets a flee path at once.
			bool shouldUpdateDirection = target == null;
			targetSpheres = FindAllInRangeAndSetTarget ();
			if ( target != null) {
				if (shouldUpdateDirection && !IsWalking) {
					UpdateDirection (targetSpheres);
				}
			}
			frameCount=0;
		}
		
		frameCount++;
		
		// Restore stamina
		cStamina = Mathf.Min (maxStamina, cStamina + Time.deltaTime);
		
		// if fallen, update the dynamic path to ensur that we dont end up on the run
		if(fallen) {
			UpdatePath ();
		}
		
		if (target == null) {
			// Attacks only with no target, no override left by a SetWalkLocation call, and an
			// expired scared timer. While firing, the agent does not move.
			if(humanAttack != null && !overrideAttack && scaredTimeOut <= 0) {	
				humanAttack.StartAttacking();
				if(humanAttack.IsFiring) {
					return;
				}
			}
			scaredTimeOut -= Time.deltaTime;
			if(scaredTimeOut < 0) { scaredTimeOut = 0; }
			if (!updateViaController) {
				// Idles for up to maxIdleTime seconds. On the next stationary frame idleTime
				// resets and one movement choice is made.
				if (!IsWalking && idleTime < maxIdleTime) {
					idleTime += Time.deltaTime;
					gameObject.GetComponent<Animation> ().CrossFade (idleClip.name, 0.1f, PlayMode.StopAll);
					return;
				} else {
					idleTime = 0;
				}
			}
			
			if (!IsWalking) 
			{
				
				// With int arguments Random.Range(1,3) yields 1 or 2. About half of the choices go
				// to positionToHold even when HoldTargetPosition is false.
				if (Random.Range (1,3) == 1 ||HoldTargetPosition) {
					if (!GridManager.AreLocationsOnSameGridSquare(positionToHold, transform.position)) {
						SetWalkLocation(positionToHold, false, false);
					}
				} else {
					// Random wander: turns by any yaw, then targets 1 to 9 grid spacings ahead,
					// since the int upper bound is exclusive.
					transform.rotation *= Quaternion.Euler(0, Random.Range(0f, 360f), 0);
					Vector3 newPosition = transform.position + (transform.forward * Globals.GridSpacing * Random.Range(1, 10));
					SetWalkLocation(newPosition, false, false);
				}

			} else {
				UpdatePath ();
			}
		} else {
			scaredTimeOut = scaredTime;
			if (!IsWalking) {
				UpdateDirection (targetSpheres);
				
			} else {
				RunFromZombie();
			}
 		}
	}

	/// <summary>
	/// Sets forceRun, so UpdatePath takes the running gait while stamina is above zero and the
	/// agent is not recovering.
	/// </summary>
	public void RunFromZombie() {
		if(humanAttack != null) {
			humanAttack.StopAttacking();
		}
		forceRun = true;
		UpdatePath();
	}
	
	/// <summary>
	/// Stamina example with maxStamina 100 and Update's +1 per second. Running costs 2 per second,
	/// a net loss of 1, so a full bar lasts about 100 s and each running frame resets cOutOfBreath.
	/// At zero, while still scared, the agent pants for outOfBreathTime seconds and is marked
	/// recovering. Walking then nets +0.5 per second, and running is blocked until stamina is full
	/// again.
	/// </summary>
	private void UpdatePath() {
		
		// we need to leave the recovering state first
		if(recovering &&  cStamina >= maxStamina) {
			recovering=false;
		}
		
		if (forceRun && cStamina > 0 && !recovering) {
			if (!updateViaController) {
				gameObject.GetComponent<Animation> ().CrossFade (runClip.name, 0.1f);
				UpdatePath (transform, runningSpeed);
			} else {
				RunAnimation();
			}
			cOutOfBreath = 0;
			cStamina -= Time.deltaTime*2;
		} else if (cOutOfBreath < outOfBreathTime  && scaredTimeOut > 0) {
			if(fallen) {
				// Currently just keep falling animation
			} else {
				gameObject.GetComponent<Animation> ().CrossFade (outOfBreathClip.name, 0.1f);
			}
			cOutOfBreath+=Time.deltaTime;
			recovering=true;
		} else {
			fallen = false;
			if (!updateViaController) {
				UpdatePath (transform, walkingSpeed);
				gameObject.GetComponent<Animation> ().CrossFade (walkClip.name, 0.1f);
			} else {
				RunAnimation();
			}
			cStamina = Mathf.Min (maxStamina, cStamina - Time.deltaTime * 0.5f);
			if(cStamina <= 0) {
				recovering =true;
			}
		}
	}
	
	/// <summary>
	/// Moves directly toward GoalLocation with the speed UpdateDirect returns. The walk clip's
	/// playback speed is newSpeed times half the clip length, so a 2 s clip at speed 1 plays at 1.
	/// Below 0.5 it fades to idle, and both fades run for speeds between 0 and 0.5.
	/// </summary>
	public void RunAnimation() {
		float newSpeed = UpdateDirect(transform, walkingSpeed, GoalLocation);
		if(newSpeed > 0) {
			GetComponent<Animation>()[walkClip.name].speed = newSpeed * (GetComponent<Animation>()[walkClip.name].length/2);
			gameObject.GetComponent<Animation>().CrossFade (walkClip.name, 0.3f);
		}
		
		if(newSpeed < 0.5f) {
			gameObject.GetComponent<Animation>().CrossFade (idleClip.name, 0.6f);
		}
	}
	
	/// <summary>
	/// Refused while a target exists. Without the controller it first tries a path that respects
	/// walls, then retries ignoring them. With the controller, SetPath's result is not checked and
	/// success stays true. On success it stops attacking and stores the run and attack-override
	/// flags.
	/// </summary>
	public bool SetWalkLocation(Vector3 newPos, bool run, bool overrideAttacking=true) {
		if (target != null) {
			return false;
		}

		bool success = true;
		if (!updateViaController) {
			respectWalls = true;
			success = SetPath (transform.position, newPos);
			if(!success) {	
				respectWalls =false;// setting respectwalls false if cant find a goal, 
				success = SetPath (transform.position, newPos);
			}
		} else {
			SetPath (transform.position, newPos, null, true, false, true);
		}
		
		if(success) {
			if(humanAttack != null) {
				humanAttack.StopAttacking();
			}
			overrideAttack = overrideAttacking;
			forceRun=run;
		}
	
		return success;
	}
	
	/// <summary>
	/// Target becomes the closest enemy within sightRange, or null. The whole list is returned for
	/// UpdateDirection.
	/// </summary>
	private BetterList<GridManager.SphereObject> FindAllInRangeAndSetTarget() {
		BetterList<GridManager.SphereObject> all = GridManager.FindAllInRange (GridManager.Enemies, gameObject, sightRange, true);
		GridManager.SphereObject closest = GridManager.FindClosest (all, gameObject);
		if (closest != null) {
			target = closest.gameObject;
		} else {
			target = null;
		}
		
		return all;
		
		
	}
	/// <summary>
	/// Faces the average vector pointing away from every live enemy. For example, at the origin
	/// with enemies at (2,0,0) and (0,0,2), it gets (-2,0,-2)/2 = (-1,0,-1). It then turns a random
	/// -90 to 90 degrees and paths 1 to 4 spacings ahead. It returns early if every enemy object is
	/// gone.
	/// </summary>
	private void UpdateDirection(BetterList<GridManager.SphereObject> targetSpheres) {
		Vector3 updatedDirection = Vector3.zero;
		int divider = 0;
		for (int i = 0; i < targetSpheres.size; i++) {
			if (targetSpheres [i].gameObject != null) {
				updatedDirection += (transform.position - targetSpheres [i].gameObject.transform.position);
				divider++;
			}
		}
		
		if(divider == 0) {
			return;
		}
		
		
		updatedDirection /= divider;

		if (updatedDirection != Vector3.zero) {
			transform.rotation = Quaternion.LookRotation (updatedDirection);
		}

		float cRot = Random.Range (-90f, 90f);
		transform.rotation *= Quaternion.Euler (0, cRot, 0);
		Vector3 newPosition = transform.position + (transform.forward * Globals.GridSpacing * Random.Range (1, 5));
		SetPath (transform.position, newPosition);
	}
	
	/// <summary>
	/// Runs when a goal is reached and also when it is not reached. It clears overrideAttack so
	/// Update may attack again.
	/// </summary>
	public void ReachedDestination() {
		
		gameObject.GetComponent<Animation> ().CrossFade (idleClip.name, 0.01f, PlayMode.StopAll);
		if(overrideAttack) {
			overrideAttack=false;
		}
	}

}
