using UnityEngine;
using Assets.Scripts.System.Common;

/// <summary>
/// Pooled can: after landing on the terrain it searches outward for a grid spot where placement
/// succeeds, else it fails back to the owner.
/// </summary>
public class GameThrowableFoodCan : JERecyclePool.JEResetableMonoObject {

	public OnTriggerInteraction onTouchGround;
	public OnTriggerInteraction onFailedPlace;
	public Rigidbody canBody;
	public MeshCollider meshCollider;
	public BuildingActions buildingAction;
	public PlacementBase placement;
	public GridObject gridObject;
	public bool returnToPlayerIfCantPlace = true;
	// while we look for the level, how many squares should we look through?
	public int maxTrySquares = 60;
	/// <summary>
	/// If we can't hit the ground in this many seconds, return the can to the player
	/// </summary>
	public float returnCanIfNotHitGroundIn = 10;
	// timer
	float timer = 0;
	bool onGround = false;

	void OnCollisionEnter(Collision collision)
	{
		// check to see if we hit the ground, since we want to hit the ground before we can do anything
		if (collision.collider.gameObject == Globals.JETerrain)
		{
			// set our rigidbody to kinematics so it no longer is affected by gravity
			canBody.isKinematic = true;
			// and mesh to false so it doesnt collide with the sniper (since we placed the can on the RoofBase, if our collider is true it would throw us off)
			if(meshCollider != null)
				meshCollider.enabled = false;
			// activate our building action now that we are on the ground
			buildingAction.gameObject.SetActive(true);
			// reset our current attack locations
			buildingAction.attackLocations.Clear();

			// should we continue to loop?
			bool loopRound = true;
			// offsetByThisManySquares
			float xDir = -1;
			// The offsets walk square rings around the landing point; lvl is the ring radius in
			// grid squares.
			float zDir = -1;
			float lvl = 1;
			int direction = 0;
			// grab our position
			Vector3 currentPosition = gameObject.transform.position;
			// Set before Place so each attempt checks the attack squares.
			placement.validateAttackSquares = true;
			// for each loop we offset the position of our placement by one square (this is to make sure we can fit on the roof, otherwise well leave it where it is)
			for (int i = 0; i < maxTrySquares && loopRound != false; i++) {
				// try to place and exit scope if it is successfull
				if (placement.Place(false))
				{
					loopRound = false;
					continue;
				}
				// else calculate the correct direction
				if (direction == 0){
					// Direction 0 runs along the near z edge; 1 and 2 walk the other sides; 3
					// closes the ring and moves out one square.
					if (zDir != -lvl) { xDir = -lvl; } // a new ring starts its edge from its corner
					zDir = -lvl; xDir++;
					if (xDir == lvl) { direction++; }
				}else if(direction == 1){
					xDir = lvl; zDir++;
					if (zDir == lvl) { direction++; }
				}else if(direction == 2){
					zDir=lvl;xDir--;
					if(xDir== -lvl) {direction++;}
				}else if(direction == 3){
					xDir = -lvl;zDir--;
					if(zDir==-lvl){ lvl++; direction = 0; }
				}

				// create our new vector3 from the increment
				Vector3 offset = new Vector3(xDir * Globals.GridSpacing, 0, zDir * Globals.GridSpacing);
				// and change our position to our current position + the new offset
				gameObject.transform.position = currentPosition + offset;

				Debug.LogWarning("Failed to place food can, trying offset: " + xDir + ", " + zDir);
			}

			// loopRound is still true only when every attempt failed.
			if (loopRound == true)
			{
				// set our can to false as we failed to place it
				buildingAction.gameObject.SetActive(false);
				// call onFailedPlace as we could not place our can anywhere
				FailedToPlace();
				return;
			}
			else{
				// set our onGround as true
				onGround = true;
				// set our grid object as on our grid
				gridObject.AddToGrid();
				// trigger our event that we are on the ground, has to be last
				onTouchGround.Trigger();
			}
		}
	}

	/// <summary>
	/// Returns the can to its falling, colliding state for the pool.
	/// </summary>
	public override void Reset ()
	{
		onGround = false;
		timer = 0;
		canBody.isKinematic = false;
		if(meshCollider != null)
			meshCollider.enabled = true;
	}

	/// <summary>
	/// Clears the landing state and frees the grid slot, then deactivates the can for reuse.
	/// </summary>
	public void OnCanDestroyed(GameObject canEaten)
	{
		timer = 0;
		onGround = false;
		JERecyclePool.ResetAllKnownTypes (canEaten);
			// this is setActive(false) cause we dont want to call reset otherwise we will get a infinite loop
		canEaten.SetActive(false);

		gridObject.RemoveFromGrid ();
		
		// false as expected, it will be recycled
		gameObject.SetActive(false);
	}

	// Use this for initialization
	void Start () {
		// assume our reference to our canBody(rigidbody) is within same level
		canBody = gameObject.GetComponent<Rigidbody>();
		// and the mesh collider
		meshCollider = gameObject.GetComponent<MeshCollider>();
		// grab assets
		BuildingActions[] buildingActions = gameObject.GetComponentsInChildren<BuildingActions>(true);
		placement = gameObject.GetComponentsInChildren<PlacementBase>(true)[0];
		buildingAction = buildingActions[0];
		gridObject = gameObject.GetComponentsInChildren<GridObject>(true)[0];
		onGround = false;
		// The building action's death hands control back here to recycle the can.
		buildingAction.OnDeathEventDestroy += OnCanDestroyed;
	}

	void FailedToPlace()
	{
		onFailedPlace.Trigger();
		// Failure reuses the destroy path, so the grid removal and deactivation are shared.
		OnCanDestroyed (buildingAction.gameObject);
		Debug.LogWarning ("Unable to place food can, returning it to owner");
	}

	void Update()
	{
		// if we are on the ground we want nothing to do
		if (onGround)
			return;
		else if(timer > returnCanIfNotHitGroundIn)
			FailedToPlace();

		// since onGround is false should we increase the timer
		timer += Time.deltaTime;
	}
}
