using UnityEngine;
using System.Collections;

/// <summary>
/// Turns toward the nearest valid target with random spread and fires on a reload timer; attacking
/// is off until StartAttacking is called.
/// </summary>
public class HumanAttack : MonoBehaviour
{
    // User Settable Values
    public Globals.TargetType[] TargetTypes;      // Targets, the human can recognize.
    public Globals.AttackType[] AttackTypes;      // Attacks, It can use on others.

    public AnimationClip attackClip;              // Clip for attacking
    public AnimationClip aimClip;                 // Clip for aiming.

    public GameObject projectile;                 // Projectile to spawn.
    public GameObject muzzleEffect;               // Effect to spawn at the turret tip.

    public bool Hunt = false;                     // If we hit a wall, should we look for something to target?

    public float reloadTime = 1.1f;               // Time between shots.
    public float turnSpeed = 1.1f;                // Speed to turn to face the enemy.
    public float firePauseTime = 0.25f;           // Time after it starts turning before it attacks.
    public float spreadAmount = 0.001f;           // Percentage of how big part should be (multiplied by distance)
    public float degreeDifferenceBeforeFiring = 15.0f;  // How close the turret has to come to facing the target before it fires.
    public bool OnlyRotationAroundYAxis = true;         // Rotate turret around the Y Axis only.
    public float hitChance = 0.85f;               // Chance of it hitting vs. missing by projecting the Z axis
    public float checkTargetFrequency = 0.5f;     // Time between checks for targets beween (sightRange).
    public GameObject spine;                      // Spine to rotate upwards. (not limited to 45 degrees like standard Quaternion.LookAt
    public float muzzleForwardOffset = 0.250f;    // distance in front of muzzle to start 

    public float damage = 45.5f;                  // Setup for the damage this thing deals.
    public float sightRange = 10.0f;               // Range to identify a target using getNearbyStatics
    public float sizeRadius = 1.5f;               // How large the human is (use for ground transform to avoid clipping)

    public GameObject myTarget = null;
    public Transform muzzlePosition;              // position we spawn our projectiles from.
    public Transform turretBall;                  // ball to rotate around that the muzzle attaches to

    #region BITS
    private int attackTypes;                      // bits
    private int targetTypes;                      // bits
    #endregion

    // Reload time also acts as the tell if the turret is firing or not.
    float nextFireTime = 0.0f;
    float nextMoveTime = 0.0f;

    // Rotation and Aiming
    private Quaternion desiredRotation;           // Rotation to look at the target.
    private float aimError = 0;
    private HealthBase otherHealth;

    private Vector3 aimPoint;                     // Point to look at
    private bool allowAttack = false;             // Allow external sources to control this human

    private float cTargetCheckTime = 0;           // Time since the last target check
    BetterList<GridManager.SphereObject> targets = new BetterList<GridManager.SphereObject>();
    private HumanBase humanBase;                  // Only defined if the HumanBase script is attached.


    public bool IsFiring { get { return myTarget != null; } }


    /// <summary>
    /// Called when humans are overrun or something, stops them from shooting back.
    /// </summary>
    public void StopAttacking()
    {
        allowAttack = false;
        myTarget = null;
    }

    /// <summary>
    /// StartAttacking
    /// Called to start allowing this human to attack things.
    /// </summary>
    public void StartAttacking()
    {
        allowAttack = true;
    }

    void Start()
    {
        targetTypes = Globals.SetupBits(TargetTypes);
        attackTypes = Globals.SetupBits(AttackTypes);
        humanBase = gameObject.GetComponent<HumanBase>();
    }

    // Update is called once per frame
    void Update()
    {
        // The check timer keeps running while attacking is off, so a check is due on the first
        // frame after StartAttacking.
        cTargetCheckTime += Time.deltaTime;
        if (!allowAttack) return;

        // Only check new targets or see if our target is in range at our check frequency!
        if (cTargetCheckTime > checkTargetFrequency)
        {
            cTargetCheckTime = 0.0f;
            if (myTarget == null) // grab a new target
            {
                GrabNewTargetFromQueue();

                // We are hunting, so lets look for some more stuff.            
                if (myTarget == null)
                {
                    CheckHunting();
                }
                // A freshly chosen target is only aimed at from the next frame.
                return;
            }

            // if our current target isn't in range, we're no longer pursuing, but we aren't dead yet.
            if (!GridManager.IsObjectInRange(GridManager.Enemies, gameObject, myTarget, sightRange, true))
            {
                // We are hunting, so lets re-target.            
                CheckHunting();
                // Cleared after CheckHunting, whose walk order depends only on targets nearby, not
                // on the old target.
                myTarget = null;
                return;
            }
        }
        // If we don't have a target, don't bother trying to aim!
        else if (myTarget == null) return;

        // Rotate the turret to look at the target.
        if (Time.time > nextMoveTime)
        {
            // A new error is drawn every aiming frame, so the aim jitters rather than holding a
            // fixed offset.
            CalculateAimError();
            CalculateAimPosition(myTarget.transform.position);
            if (OnlyRotationAroundYAxis == true)
            {
                // Keeps the turret's current x and z tilt and takes only the yaw toward the
                // target.
                desiredRotation = Quaternion.Euler(turretBall.rotation.eulerAngles.x, desiredRotation.eulerAngles.y, turretBall.rotation.eulerAngles.z);
            }
            // Slerp by deltaTime * turnSpeed eases in; with turnSpeed 1.1 at 60 fps each frame
            // closes about 1.8% of the remaining angle.
            turretBall.rotation = Quaternion.Slerp(turretBall.rotation, desiredRotation, Time.deltaTime * turnSpeed);
            gameObject.GetComponent<Animation>().CrossFade(aimClip.name, 0.1f);
        }
        // Firing is checked even while nextMoveTime freezes aiming, but nextFireTime is set at
        // least as far ahead whenever reloadTime exceeds firePauseTime.
        if (Time.time >= nextFireTime)
        {
            FireProjectile();
        }
    }


    // Called to check if we aren't supposed to check hunting or not.
    void CheckHunting()
    {
        if (Hunt && humanBase != null)
        {
            GridManager.BetterTargets(targetTypes, targets);
            GridManager.SphereObject target = GridManager.FindClosestInRange(targets, gameObject, sightRange, false);
            if (target != null)
            {
                GameObject obj = target.gameObject;
                // The coroutine issues the walk order and ends after one frame.
                StartCoroutine(RunInParallell(obj));
            }
        }
    }

    IEnumerator RunInParallell(GameObject obj)
    {
        // Walks toward the target without holding there, unlike GoToPosition, so the human can
        // keep hunting.
        humanBase.SetWalkLocation(obj.transform.position, true, false);

        yield return null;
    }


    // Acquire a new target from our Queue of possible targets (where each object 
    // added is added to the queue only if it is in range -- engages range detection on an 
    // individual basis.
    void GrabNewTargetFromQueue()
    {
        GridManager.BetterTargets(targetTypes, targets);
        GridManager.SphereObject objSph = GridManager.FindClosestInRange(targets, gameObject, sightRange, true);
        if (objSph != null)
        {
            GameObject obj = objSph.gameObject;
            if (obj != null)
            {
                myTarget = obj;
                otherHealth = myTarget.GetComponent(typeof(HealthBase)) as HealthBase;
                // A target without health or already dead is rejected and myTarget cleared below.
                if (otherHealth != null && !otherHealth.IsDead)
                    return;
            }
        }
        myTarget = null;
    }

    // Calculate where the muzzle position should rotate towards.
    void CalculateAimPosition(Vector3 targetPos)
    {
        // The same error goes on all three axes, so the miss lies along the diagonal.
        aimPoint = new Vector3(targetPos.x + aimError, targetPos.y + aimError, targetPos.z + aimError);
        desiredRotation = Quaternion.LookRotation(aimPoint - turretBall.position);
    }

    // Modifies the error of our aiming with some randomness.
    void CalculateAimError()
    {
        // Spread grows with range: 0.001 at 20 units gives an error within ±0.02 units.
        float effectiveDegreeRadius = spreadAmount * Vector3.Distance(myTarget.transform.position, muzzlePosition.position);
        aimError = Random.Range(-effectiveDegreeRadius, effectiveDegreeRadius);
    }


    /// <summary>
    /// Fires the Gun.
    /// </summary>
    void FireProjectile()
    {
        if (otherHealth == null || otherHealth.IsDead)
        {
            // It didn't return or doesn't have a health or attack, so untarget it.
            myTarget = null;
            return;
        }
        float rotDif = Globals.RotationDifference(turretBall.rotation, desiredRotation);
        // No shot until the turret is within this many degrees of the desired rotation.
        if (Mathf.Abs(rotDif) < degreeDifferenceBeforeFiring)
        {
            gameObject.GetComponent<Animation>().CrossFade(attackClip.name, 0.1f);
            nextFireTime = Time.time + reloadTime;
            // Aiming pauses for firePauseTime after each shot so the turret holds while firing.
            nextMoveTime = Time.time + firePauseTime;

            Quaternion newRot = Quaternion.LookRotation(aimPoint - muzzlePosition.transform.position, Vector3.up);
            if (muzzleEffect != null)
                Instantiate(muzzleEffect, muzzlePosition.position + muzzleForwardOffset * muzzlePosition.forward, newRot);

            GameObject projObject = Instantiate(projectile, muzzlePosition.position + muzzleForwardOffset * muzzlePosition.forward, newRot) as GameObject;

            // Should we miss or hit?
            if (Random.Range(0f, 1f) <= hitChance)
            {
                // Setup the projectile to have the damage attached, also might be necessary on something else.
                Projectile proj = projObject.GetComponent(typeof(Projectile)) as Projectile;
                if (proj != null)
                {
                    HealthZoneDamage hzd = otherHealth.GetHealthDamageZone(null);
                    hzd.Damage = damage;
                    proj.SetAttackZone(hzd);
                }
                else
                {
                    // Without a Projectile component the damage applies at once.
                    otherHealth.DoDamage(damage);
                }
            }
        }
    }

    void LateUpdate()
    {
        if (spine != null && myTarget != null)
        {
            // Look At the Target
            Quaternion targetPos = Quaternion.LookRotation(myTarget.transform.position - gameObject.transform.position);
            // Only the spine's yaw follows the target; the 45 degree offset is subtracted from the
            // look angle.
            spine.transform.rotation = Quaternion.Euler(spine.transform.rotation.eulerAngles.x, targetPos.eulerAngles.y - 45, spine.transform.rotation.eulerAngles.z);
        }
    }

}
