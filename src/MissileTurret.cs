using UnityEngine;
public class MissileTurret : MonoBehaviour {
	public float reloadTime = 1.1f;
	public float turnSpeed = 1.1f;
	public float firePauseTime = 0.25f;	
	public float spreadAmount = 0.001f;
	
	public string TriggerOnTag = "Enemy";
	
	public GameObject missile;
	public GameObject muzzleEffect;
	
	private Transform myTarget;
	
	public Transform[] muzzlePositions;
	public Transform pivot_Tilt;
	public Transform pivot_Pan;
	private Transform aim_Pan;
	private Transform aim_Tilt;
	
	float nextFireTime;
	
	void Start () {
		//create some game objects to store our desired rotations
		aim_Pan = new GameObject().transform;
		aim_Tilt = new GameObject().transform;
		
		//set their position to be the turret
		aim_Pan.position = this.gameObject.transform.position;
		aim_Pan.rotation = this.gameObject.transform.rotation;
		
		aim_Tilt.position = this.gameObject.transform.position;
		aim_Tilt.rotation = this.gameObject.transform.rotation;
	
	}
	
	void Update () {
		//return if we don't have a target
		if(myTarget == null){
			return;
		}
		
		//so the aim angles aren't messed up
		aim_Pan.position = this.gameObject.transform.position;
		aim_Tilt.position = this.gameObject.transform.position;
		
		
		//aim our angles
		aim_Pan.LookAt(myTarget);
		// Keep only the yaw, so the pan pivot turns about the vertical axis while the tilt pivot
		// takes the full look rotation.
		aim_Pan.eulerAngles = new Vector3(0, aim_Pan.eulerAngles.y, 0 );
		
		aim_Tilt.LookAt(myTarget);
		
		//lerp to the new aim
		pivot_Pan.rotation         = Quaternion.Lerp( pivot_Pan.rotation,  aim_Pan.rotation,   Time.deltaTime * turnSpeed);
		pivot_Tilt.rotation         = Quaternion.Lerp( pivot_Tilt.rotation,  aim_Tilt.rotation,   Time.deltaTime * turnSpeed);
		
		//fire our weapon at the aim (better !)
		if(Time.time >= nextFireTime){
			 // Fires whenever the reload has elapsed, whether or not the pivots have finished
			 // turning.
			 FireProjectile();
		}	
	}
	
	void OnTriggerEnter(Collider other){
		
		//return if we already have a target
		if(myTarget){ return; }
		
		//check to see if the trigger was the correct tag
		if(other.gameObject.tag == TriggerOnTag){
			// The first shot comes after half a reload, e.g. 0.55 s with reloadTime 1.1.
			nextFireTime = Time.time + (reloadTime * 0.5f);
			myTarget = other.gameObject.transform;
		}
	}
	
	void OnTriggerExit(Collider other){
		//if the object leaving the trigger is our target we want to set our target to null
		if(other.gameObject.transform == myTarget){
			myTarget = null;	
		}
	}
	
	void FireProjectile () {
		//make a sound
		if(GetComponent<AudioSource>() != null){
			GetComponent<AudioSource>().Play();
		}
			
		// The reload is set before the muzzle check, so the sound and timer still run with no
		// muzzles.
		nextFireTime = Time.time + reloadTime;
		
		//return if we don't have any muzzle positions
		if((muzzlePositions == null) || (muzzlePositions.Length <= 0)) { return; }
		
		int index =  Random.Range(0, muzzlePositions.Length);
		
		//make a new muzzle effect
		if(muzzleEffect != null){
			Instantiate( muzzleEffect, muzzlePositions[index].position, muzzlePositions[index].rotation );
		}
		
		
		
		 //make a new projectile
		 GameObject projectileObj = Instantiate(missile, muzzlePositions[index].position, muzzlePositions[index].rotation) as GameObject;
		 // Only prefabs with a Missile component are handed the target. Others fly straight.
		 Missile missileScript = projectileObj != null ? projectileObj.GetComponent<Missile>() : null;
		 
		 //if it is a missile, send our target
		 if(missileScript != null){
			 missileScript.myTarget = this.myTarget;
		 }
		 
		 

	}
	
}
