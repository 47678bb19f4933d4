/*
 * Drives a turret that registers its parent as a building on the grid, checks for enemies on a
 * timer and eases its ball toward a randomly offset aim point. Each frame, Update first handles
 * targeting: when the check timer elapses it either picks the closest enemy in sight range or
 * drops a target that has left range. It then aims, and FireProjectile shoots once the ball is
 * close enough to the desired rotation and the reload time has passed. Projectiles and muzzle
 * effects come from recycle pools and are handed back through the ProjectileFinished and
 * MuzzleFinished callbacks.
 */
using UnityEngine;
using Assets.Scripts.System.Common;

public class Turret : MonoBehaviour 
{
    public bool checkSight = true;
	public float reloadTime = 1.1f;
	public float turnSpeed = 1.1f;
	public float firePauseTime = 0.25f;	
	public float spreadAmount = 0.001f;
	/// <summary>
	/// Firing happens only while the absolute angle between the current and desired rotation is
	/// below this many degrees.
	/// </summary>
	public float degreeDifferenceBeforeFiring = 15f;
	public bool OnlyRotationAroundYAxis = true;
	/// <summary>
	/// Compared against a uniform 0..1 roll, so 0.85 gives about 85% of shots a damage zone; a
	/// missed shot still spawns a projectile but gets no zone here.
	/// </summary>
	public float hitChance = 0.85f;
    public float checkTargetFrequency = 0.5f;
	
	public string TriggerOnTag = "Enemy";
	
	public GameObject projectile;
	public GameObject muzzleEffect;
    public JESoundClip fireSound;
    public float damage = 4.5f;
    public float sightRange = 10f;
    public float sizeRadius = 1.5f;

	public Transform myTarget;
	public Transform muzzlePosition;
	public Transform turretBall;

    JERecyclePool projectiles;
    JERecyclePool muzzleEffects;

    /// <summary>
    /// Accumulates frame time until it exceeds checkTargetFrequency, then resets to zero.
    /// </summary>
    float cTargetCheckTime = 0;
	float nextFireTime;
    /// <summary>
    /// Aiming is frozen until this time, which is set firePauseTime after each shot.
    /// </summary>
    float nextMoveTime;
	Quaternion desiredRotation;
	/// <summary>
	/// One random offset added equally to x, y and z of the target position.
	/// </summary>
	float aimError;
    HealthBase otherHealth;
    Vector3 aimPoint;
		
	void Start ()
    {
        // The parent object is registered; OnDisable removes that same parent from the Buildings
        // list.
        GridManager.AddObject(Globals.TargetType.Building, transform.parent.gameObject, sizeRadius);

        if (muzzleEffect != null)
            muzzleEffects = JERecyclePool.CreateRecyclePool(muzzleEffect, false, 0, 3);
        projectiles = JERecyclePool.CreateRecyclePool(projectile, false, 0, 0);
	}

    void OnDisable()
    {
        GridManager.RemoveObject(GridManager.Buildings, transform.parent.gameObject);
    }

	void Update ()
    {
        if (JEEnginePause.SystemPaused)
            return;

       cTargetCheckTime += Time.deltaTime;
        if (cTargetCheckTime > checkTargetFrequency)
        {
            //look for a new target every checkTargetFrequency
            cTargetCheckTime = 0;

            if (myTarget == null)
            {
                // A frame spent acquiring a target neither aims nor fires.
                GrabNewTargetFromQueue();
                return;
            }
            else if (!GridManager.IsObjectInRange(GridManager.Enemies, turretBall.gameObject, myTarget.gameObject, sightRange, checkSight))
            {
                myTarget = null;
                return;
            }
        }
        else if (myTarget == null)
        {
            // Between checks there is nothing to do without a target.
            return;
        }

        if (Time.time > nextMoveTime)
        {
           // The error is re-rolled every frame the turret moves, so the aim point jitters around
           // the target.
           CalculateAimError();
           CalculateAimPosition(myTarget.position);
           
           if (OnlyRotationAroundYAxis)
           {
               // Keeps the ball's current x and z angles so only the yaw follows the target.
               desiredRotation = Quaternion.Euler(turretBall.rotation.eulerAngles.x, desiredRotation.eulerAngles.y, turretBall.rotation.eulerAngles.z);
           }
           
           // Moves a fraction deltaTime*turnSpeed of the remaining rotation each frame, e.g.
           // 0.016*1.1 ≈ 1.8%, so turning slows as it closes in.
           turretBall.rotation = Quaternion.Slerp(turretBall.rotation, desiredRotation, Time.deltaTime * turnSpeed);
        }
		   
		// This check still runs during the firing pause; FireProjectile itself gates on the angle.
		if (Time.time >= nextFireTime)
        {
           FireProjectile();
		}	
	}

    private void GrabNewTargetFromQueue()
    {
        GridManager.SphereObject ob = GridManager.FindClosestInRange(GridManager.Enemies, turretBall.gameObject, sightRange, checkSight);
        if (ob != null)
        {
            GameObject closestObject = ob.gameObject;
            //check if the object has health
            if (closestObject != null)
            {
                myTarget = closestObject.transform;
                otherHealth = closestObject.GetComponent(typeof(HealthBase)) as HealthBase;

                // A target is kept only if it has a HealthBase; otherwise control falls through
                // and myTarget is cleared.
                if (otherHealth != null)
                    return;
            }
        }

        myTarget = null;   
    }

    private void CalculateAimPosition(Vector3 targetPos)
    {
        aimPoint = new Vector3(targetPos.x + aimError,
                               targetPos.y + aimError,
                               targetPos.z + aimError);

        desiredRotation = Quaternion.LookRotation(aimPoint - turretBall.position);
    }

	private void CalculateAimError()
    {
		// Spread grows with distance: spreadAmount 0.001 at 20 units gives totalError 0.02, so
		// aimError lies in [-0.02, 0.02].
		float totalError = spreadAmount * Vector3.Distance(myTarget.position, muzzlePosition.position );
		aimError = Random.Range( -totalError, totalError );	
	}

    /// <summary>
    /// Given to each projectile as OnFinished so it returns to the pool instead of being destroyed.
    /// </summary>
    public void ProjectileFinished(GameObject obj)
    {
        projectiles.Destroy(obj);
    }

    public void MuzzleFinished(GameObject obj)
    {
        muzzleEffects.Destroy(obj);
    }

	private void FireProjectile ()
    {
        // With no living health, no shot is fired; myTarget itself is left to the periodic range
        // check.
        if (otherHealth == null || otherHealth.IsDead)
        {
            otherHealth = null;
            return;
        }
		
		//work out the angle difference between the turrets current angle and our needed angle
		float angleDif = Globals.RotationDifference(turretBall.rotation, desiredRotation);
		
		//if we are looking close enough at the target, and we finished pausing then fire !
		if( Mathf.Abs(angleDif) < degreeDifferenceBeforeFiring ){
			nextFireTime = Time.time + reloadTime;	
			nextMoveTime = Time.time + firePauseTime;
			
			// Uses the last computed aimPoint, which stays unchanged while aiming is paused.
			Quaternion muzzleVector = Quaternion.LookRotation( aimPoint - muzzlePosition.transform.position, Vector3.up );
			
			//make a new muzzle effect
			if(muzzleEffect != null){
				GameObject newme = muzzleEffects.Create(muzzlePosition.position, muzzleVector);
                EffectFinished ef = newme.GetComponent<EffectFinished>();
                ef.OnFinished = new ActionBase.NotificationFull(MuzzleFinished);
			}

            if (fireSound != null)
                fireSound.PlayClip();
            //make a new projectile
            GameObject proj = projectiles.Create(muzzlePosition.position, muzzleVector);
            Projectile pr = proj.GetComponent(typeof(Projectile)) as Projectile;
            if (pr != null)
            {
                 pr.OnFinished = new ActionBase.NotificationFull(this.ProjectileFinished);
			}


			//will it hit ?
			if( Random.Range(0f, 1f) <= hitChance ){
				if(pr != null)
                {
                    //if the bullets hits a valid target
                    //randomly select the victim health zone
                    HealthZoneDamage hzd = null;
                    // The integer Random.Range excludes its maximum, so the index covers 0 to
                    // Length-1.
                    if (otherHealth.hZScript != null && otherHealth.hZScript.healthZone.Length > 0)
                    {
                        int numZones = otherHealth.hZScript.healthZone.Length;
                        numZones = Random.Range(0, numZones);
                        hzd = otherHealth.GetHealthDamageZone(otherHealth.hZScript.healthZone[numZones]);
                    }

                    // Without zones, a default damage zone is requested with null.
                    if (hzd == null)
                        hzd = otherHealth.GetHealthDamageZone(null);
                    

                    // The turret's damage replaces whatever the zone carried before the projectile
                    // takes it.
                    hzd.Damage = damage;
                    pr.SetAttackZone(hzd);

                }
                else
                {
                    // Without a Projectile component, damage is applied instantly on a successful
                    // roll.
                    otherHealth.DoDamage(damage);
               		Debug.LogError("Use projectile bullets for correct registration!");

                }
			}
			
		}
	}

}
