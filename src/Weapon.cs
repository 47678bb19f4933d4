/*
 * Holds a weapon's configuration and runs two kinds of use. The first is magazine bookkeeping:
 * FireBullet gates the fire rate and takes bullets, and ReloadBullets refills over time per bullet
 * or per magazine. The second is a target-driven path: ConnectWithOwner and SetTarget must be
 * called before Aim and FireProjectile, which turn a pivot toward a target and spawn projectiles.
 * nextMoveTime is the fire-rate gate shared by both paths.
 */
using UnityEngine;
using System;

using Assets.Scripts.Base;

public class Weapon : MonoBehaviour {

	public enum FireType
	{
		SingleBullet,
		Automatic,
		Continous,
	}
	
	public FireType fireMode;
	
	public string weaponName;
	public Globals.AttackType attackType;
	
	public GameObject weaponSprite;
	
	public float aimAnimationTime = 1.0f;
	public float fireAnimationTime = 1.0f;
	public float idleAnimationTime = 1.0f;
	
	public JESoundClip  attachMag;
    public JESoundClip detatchMag;
    public JESoundClip  reloadSound;
    public JESoundClip  reloadPerBulletSound;
	public JESoundClip	fireSound;
	
	public AnimationClip aim;
	public AnimationClip fire;
	public AnimationClip idle;
	
	public GameObject weaponModel;
	public GameObject projectile;
	public GameObject muzzleEffect;

    public int bulletsFiredPerShot = 1;
	
	public float reloadTime = 1.1f;
	public int maxBulletsInMag = 6;
    public bool magazineReload = false;
	public int bulletsInMag = 6;

    [HideInInspector]
    public float ammoModifier = 1.0f;
	
	public Transform muzzlePosition;
    public Transform[] muzzleZoomPosition;

    public Transform bulletOriginPosition;
	
	public float firePauseTime = 0.25f;
    public float limitFirePause = 0.025f;
	
	public float spreadAmount = 0.001f;
	public float damage = 5.5f;
	
	public float aimFiringDegree = 15.0f;
	public float hitChance = 0.85f;
	
	public float muzzleForwardOffset = 0.25f;
	
	public JEMaterialManager.MaterialDictionary MaterialDictionary = new JEMaterialManager.MaterialDictionary();

    [HideInInspector]
    public float DamageFactor = 1.0f;

    [HideInInspector]
    public float ReloadSpeedFactor = 1.0f;
    [HideInInspector]
    public float WeaponRecoveryFactor = 1.0f;
	
	private float turnSpeed = 1.1f;
	private float aimError;
	private bool onlyRotationAroundYAxis = true;
	
	private HealthBase otherHealth;
	private Vector3 aimPoint;
	private Transform rotationPivot;
	
	private int attackTypes;
	
	private float nextFireTime;
	
	private float nextMoveTime;
	
	private Quaternion desiredRotation;
	private GameObject objectToAnimate;
    public float PiercingAbility = 0.0f;
	
	private float totalAccumulatedReloadTime;
	private float accumulatedReload;
    private bool firstReload = true;

    /// <summary>
    /// Damage per shot, for example 5.5 × 1 bullet.
    /// </summary>
    public float CalculatedDamage
    {
        get
        {
			return damage * bulletsFiredPerShot;
        }
    }
	
	/// <summary>
	/// Capacity scaled by ammoModifier and rounded, for example 6 × 1.5 = 9.
	/// </summary>
	public float internalMaxBullets
	{
		get
		{
			return Mathf.RoundToInt(maxBulletsInMag * ammoModifier);
		}
	}

    /// <summary>
    /// A magazine reload takes one scaled reloadTime; a per-bullet reload of the full capacity
    /// takes, for example, 6 × 1.1 = 6.6 s.
    /// </summary>
    public float MaxReloadTime()
    {
        float localReload = reloadTime * ReloadSpeedFactor;
        if (magazineReload)
            return localReload;

        return internalMaxBullets * localReload;
    }

    public float ReloadTime()
    {
        float localReload = reloadTime * ReloadSpeedFactor;
        if (magazineReload)
            return localReload;

        // Only the missing bullets count, for example 2 of 6 left gives 4 × 1.1 = 4.4 s.
        float bulletsToReload = (internalMaxBullets - bulletsInMag);

        return (bulletsToReload) * localReload;
    }

    public float ReloadTimeLeft()
    {
        if (bulletsInMag >= internalMaxBullets)
            return 0;

        // In per-bullet mode, accumulatedReload is the progress toward the next bullet, so
        // subtracting it gives the remaining time.
        return ReloadTime() - accumulatedReload;
    }

    /// <summary>
    /// Call with the elapsed time; returns true once the magazine is full. The first call of a
    /// cycle plays the start sounds.
    /// </summary>
    public bool ReloadBullets(float time)
    {
        if (bulletsInMag >= internalMaxBullets)
        {
            totalAccumulatedReloadTime = 0.0f;
            return true;
        }

        if (firstReload)
        {
            totalAccumulatedReloadTime = 0.0f;

            // A magazine reload discards the rounds still loaded.
            if (magazineReload)
                bulletsInMag = 0;

            if (reloadSound != null)
                reloadSound.PlayClip();

            if (detatchMag != null)
                detatchMag.PlayClip();

            if (reloadPerBulletSound != null)
                reloadPerBulletSound.PlayClip();

            firstReload = false;
        }

        totalAccumulatedReloadTime += time;
        accumulatedReload += time;
        float localReloadTime = reloadTime * ReloadSpeedFactor;
        if (magazineReload)
        {
            if (accumulatedReload > localReloadTime)
            {
                bulletsInMag = (int)internalMaxBullets;
                accumulatedReload = 0;
            }
        }
        else
        {
            // One call can load several bullets: reloadTime 1.1 and 2.5 s accumulated load two and
            // carry 0.3 s over. The last bullet plays attachMag instead of the per-bullet sound.
            while ((bulletsInMag < internalMaxBullets) && (accumulatedReload > localReloadTime))
            {
                accumulatedReload -= localReloadTime;
                bulletsInMag += 1;
                if (bulletsInMag < internalMaxBullets && reloadPerBulletSound != null)
                    reloadPerBulletSound.PlayClip();
            }
        }
		
        if (bulletsInMag >= internalMaxBullets)
        {
            accumulatedReload = 0.0f;
			// Resetting firstReload lets the next reload cycle play its start sounds again.
			firstReload = true;
            if (attachMag != null)
                attachMag.PlayClip();
            return true;
        }
        else
            return false;
    }

    public void PlayFireSound() {
		if( fireSound != null )
			fireSound.PlayClip();
	}

    public void ConnectWithOwner(GameObject objectToAnimate, float turnspeed, bool onlyRotationAroundYAxis = true)
    {
        this.objectToAnimate = objectToAnimate;
        turnSpeed = turnspeed;
        this.onlyRotationAroundYAxis = onlyRotationAroundYAxis;

        // Sets each clip's speed so it lasts its configured time: fireAnimationTime 0.5 gives
        // speed 2. objectToAnimate needs an Animation component holding these clips.
        objectToAnimate.GetComponent<Animation>()[fire.name].speed = 1.0f / fireAnimationTime;
        objectToAnimate.GetComponent<Animation>()[aim.name].speed = 1.0f / aimAnimationTime;
        objectToAnimate.GetComponent<Animation>()[idle.name].speed = 1.0f / idleAnimationTime;
    }

    public void SetTarget(Transform rotationPivot, HealthBase otherHealth)
    {
        this.rotationPivot = rotationPivot;
        this.otherHealth = otherHealth;
    }
	
	/// <summary>
	/// Draws a new random error on each call and turns the pivot part way toward the target, at
	/// turnSpeed × deltaTime.
	/// </summary>
	public void Aim()
	{
		if( otherHealth == null )
			return;
		
		CalculateAimError();
		CalculateAimPosition();

        if (onlyRotationAroundYAxis)
        {
            // Keeps the pivot's current x and z angles and takes only the yaw from the desired
            // rotation.
            desiredRotation = Quaternion.Euler(rotationPivot.rotation.eulerAngles.x, desiredRotation.eulerAngles.y, rotationPivot.rotation.eulerAngles.z);
        }

        rotationPivot.rotation = Quaternion.Slerp(rotationPivot.rotation, desiredRotation, Time.deltaTime * turnSpeed);
		
		objectToAnimate.GetComponent<Animation>().CrossFade(aim.name, 0.1f);
	}

    public void CalculateAimPosition()
    {
        if (otherHealth == null)
            return;

        Vector3 position = otherHealth.gameObject.transform.position;
        // The same error is added on all three axes, so the offset lies along the (1,1,1)
        // diagonal.
        aimPoint = new Vector3(position.x + aimError,
                              position.y + aimError,
                              position.z + aimError);

        desiredRotation = Quaternion.LookRotation(aimPoint - rotationPivot.position);
    }

    public void CalculateAimError()
    {
        if (otherHealth == null)
            return;
		
		// Spread grows with distance: 0.001 at 50 m gives an error within ±0.05.
		float localSpreadAmount = spreadAmount * Vector3.Distance(otherHealth.gameObject.transform.position, muzzlePosition.position);
		
        aimError = UnityEngine.Random.Range(-localSpreadAmount, localSpreadAmount);
    }
	
	public bool PeakFireBullet()
	{
		// Reports whether the fire gate has elapsed, without consuming anything.
		if(nextMoveTime < Time.time)
		{
			return true;
		}
		
		return false;
	}
	
	public bool FireBullet(bool force = false, bool consumeAmmo = true)
	{
		// force skips the timer but not the empty-magazine check.
		if(force || (nextMoveTime < Time.time))
		{
			if(bulletsInMag > 0)
			{
				// The pause never drops below limitFirePause: 0.25 × a 0.05 recovery factor gives
				// 0.0125, which is raised to 0.025.
				nextMoveTime = Time.time + Mathf.Max(firePauseTime * WeaponRecoveryFactor, limitFirePause);
				if( consumeAmmo )
					bulletsInMag--;

				PlayFireSound();
				
				return true;
			}
		}
		
		return false;
	}
	
	public void FireProjectile()
	{
        if (otherHealth == null)
            return;

		float rotDiff = Globals.RotationDifference(rotationPivot.rotation, desiredRotation);
		// Fires only when the pivot is within aimFiringDegree of the desired rotation; otherwise
		// nothing happens.
		if (Mathf.Abs(rotDiff) < aimFiringDegree)
		{
			objectToAnimate.GetComponent<Animation>().CrossFade(fire.name, 0.1f);

            nextFireTime = Time.time + (reloadTime * ReloadSpeedFactor);
            nextMoveTime = Time.time + (firePauseTime * WeaponRecoveryFactor);

            Quaternion rotation = Quaternion.LookRotation(aimPoint - muzzlePosition.transform.position, Vector3.up);

            if (muzzleEffect != null)
                Instantiate(muzzleEffect, muzzlePosition.position + (muzzleForwardOffset * muzzlePosition.forward), rotation);

            GameObject bullet = Instantiate(projectile, muzzlePosition.position + (muzzleForwardOffset * muzzlePosition.forward), rotation) as GameObject;
			
            // The projectile is always spawned, but damage is set only on a hit roll against
            // hitChance. It goes through the projectile's attack zone, or straight to the target's
            // health when the projectile has no Projectile component.
            if (UnityEngine.Random.Range(0.0f, 1.0f) <= hitChance)
            {
                Projectile projectileComp = bullet.GetComponent(typeof(Projectile)) as Projectile;
                if (projectileComp != null)
                {
                    HealthZoneDamage damageZone = otherHealth.GetHealthDamageZone(null);
                    damageZone.Damage = damage;
                    projectileComp.SetAttackZone(damageZone);
                }
                else
                    otherHealth.DoDamage(damage);
            }
        }
	}
}
