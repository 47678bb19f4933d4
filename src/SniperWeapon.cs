/*
 * Adds scope behaviour to the Weapon on the same object. Awake registers the component in
 * GlobalStatistics.guiBinderWeapons under weaponType, and Start binds the extra triggers and the
 * bullet code to SniperScope.instance. Each frame, while this is the scope's current weapon,
 * Update feeds player and mouse movement into a spring that sways the weapon model, and it also
 * runs the delayed-fire countdown that ends in SniperScope.instance.FireBullet. PowerCharge adds
 * Time.deltaTime to the charge timer on SniperScope, and the speed, spread and damage getters turn
 * that shared timer into values through animation curves. currentZoomLevel indexes several
 * per-level arrays, so each needs an entry for every level that can be reached.
 */
using UnityEngine;
using System.Collections.Generic;

using Assets.Scripts.Base;
using Assets.Scripts.Extension;
using Assets.Scripts.System.Math;
using Assets.Scripts.System.Common;

[RequireComponent(typeof(Weapon))]
public class SniperWeapon : MonoBehaviour
{
	/// <summary>
	/// Hook components: Start sets owner on each non-null entry, then the fire, reload, button and
	/// activation events below are forwarded to every entry in extraTrigger.
	/// </summary>
	public abstract class AWeaponTrigger : MonoBehaviour
	{
		[HideInInspector]
		public SniperWeapon owner;
		
		public abstract void WeaponFired();
		
		public abstract void WeaponReloadStarted();
		
		public abstract void WeaponReloadEnded();
		
		public abstract void FireButtonPressed();
		
		public abstract void FireButtonReleased();
		
		public abstract void WeaponActive();
		
		public abstract void WeaponInActive();
		
	}
	
	/// <summary>
	/// PowerCharge lets Always charge whenever breath is held, while AimUpOnly also needs aimUp to
	/// be true.
	/// </summary>
	public enum ChargeSetting
	{
		Always,
		AimUpOnly,
	}
	
	/// <summary>
	/// Indexed by currentZoomLevel with no bounds check, so vignetteZoomAlpha needs an entry for
	/// each reachable zoom level; movementFactor below follows the same rule.
	/// </summary>
	public float vignetteAlpha
	{
		get {
			return vignetteZoomAlpha[currentZoomLevel];
		}
	}
	
	public float movementFactor
	{
		get {
			return springMovementFactorZoom[currentZoomLevel];
		}
	}
	
	/// <summary>
	/// Returns null when no effects are configured, and FireGraphics then spawns none.
	/// </summary>
	public GameObject bulletFiredEffect
	{
		get 
		{
			if( bulletZoomFiredEffects == null || bulletZoomFiredEffects.Length <= 0 )
				return null;
			
			return bulletZoomFiredEffects[currentZoomLevel];
		}
	}
	
	/// <summary>
	/// The smaller of ZoomLevels.Length and zoomLevels, but never below 1: length 4 with zoomLevels
	/// 3 gives 3, and zoomLevels 0 gives 1. The setter writes only the zoomLevels field.
	/// </summary>
	public int MaxZoomLevels
	{
		get
		{
			return Mathf.Max(Mathf.Min(ZoomLevels.Length, zoomLevels),1);
		}
		set
		{
			zoomLevels = value;
		}
	}
	
	public AWeaponTrigger[] extraTrigger;
	
	public bool hideWeaponOnReload = true;
	
	public bool allowOtherBullets = true;
	
	[HideInInspector]
	public Weapon weapon;
	
	public GlobalStatistics.JEWeapon.Weapons weaponType;
	
	public float[] vignetteZoomAlpha;
	
	[HideInInspector]
	public JEGUIWeaponBinder weaponBinder;
	
	public SniperGUIInteraction guiInteraction;
	
	public SniperTravelBullet bulletCode;
	
	public SniperPowerUpScope powerUpScope;
	
	public GameObject zoomCamera;
	
	public GameObject zoomCameraObjects;
	
	public float recoilModifier = 1.0f;
	
	[HideInInspector]
	public float spreadScale = 1.0f;
	
    public JESpring weaponMovementSpring = new JESpring();
	public float[] springMovementFactorZoom;
	
	public GameObject zoomObject;
	
	public float fireDelay;
	
	[HideInInspector]
	public float lastFireTime = 1000.0f;
	
	[HideInInspector]
	public bool delayedFireActivated;
	
	/// <summary>
	/// Elapsed time of the delayed shot: FireLater resets it to 0 and Update adds Time.deltaTime.
	/// </summary>
	private float cFireDelay;
	
	public AnimationCurve damageDistanceFallOff = new AnimationCurve(new Keyframe(0, 1), new Keyframe(100, 0.9f));
	
	private JERecyclePool muzzleEffects;
	
	[HideInInspector]
	public bool enableTouchZoom = false;
	
	public UIJoystick touchZoomJoystick;
	
	public float zoomTransitionSpeed = 10.0f;
	
	public float[] ZoomLevels;
	public int zoomLevels;
	
	public float[] sensitivity;
	
    public int currentZoomLevel;
    public GameObject[] bulletZoomFiredEffects;
    [HideInInspector]
    public bool clicked = false;
    [HideInInspector]
    public bool hasBeenFired = false;
    [HideInInspector]
    public bool afterFireTrigger = false;
    [HideInInspector]
    public bool skippedFireStart = false;
    /// <summary>
    /// Normalized zoom position, kept as level / MaxZoomLevels by the zoom methods and moved
    /// directly by the touch joystick.
    /// </summary>
    private float cZoomValue = 0;
    public ChargeSetting chargeMode;

    /// <summary>
    /// Makes reload start and end reach the triggers once per reload cycle, however often they are
    /// called.
    /// </summary>
    private bool reloadStarted = false;

    public AnimationCurve spreadOnCharge = new AnimationCurve(new Keyframe(0, 0.15f), new Keyframe(1, 0.0f));

    public float fullyChargedDamageMultiplierMax = 3.5f;
    public AnimationCurve zoomRecoilCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 10), new Keyframe(1, 0));

    [HideInInspector]
    public GameObject lastFireEffect;

    public List<SniperScope.PowerChargeLevels> powerLevels = new List<SniperScope.PowerChargeLevels>();

    /// <summary>
    /// Maps charge time × chargeModifier to shakeStart; with the default keys a modifier of 1
    /// reaches full charge after 5 seconds.
    /// </summary>
    public AnimationCurve powerChargeCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.35f, 0.25f), new Keyframe(5, 1.0f));
    public AnimationCurve powerDamageCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 0.5f), new Keyframe(1, 1));
    public AnimationCurve powerSpeedCurve = new AnimationCurve(new Keyframe(0, 0.0f), new Keyframe(0.5f, 0.05f), new Keyframe(1.0f, 0.15f));
    public AnimationCurve powerShakeCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 0.5f), new Keyframe(1, 1));

    public float zoomTurnSpeed = 1.5f;
    public float maxZoomRotation = 270.0f;

    [HideInInspector]
    public bool aimUp = true;

    /// <summary>
    /// Accumulated charge sway; it decays on each charging call and is zeroed when charge is lost.
    /// </summary>
    private Vector2 shakeVector = new Vector2();

    [HideInInspector]
    public float lastZoomAddition;

    [HideInInspector]
    private int lastZoomedInLevel = 1;
	
	/// <summary>
	/// Shows the shot at once; Update fires the bullet later, once cFireDelay exceeds fireDelay.
	/// </summary>
	public void FireLater()
	{
		cFireDelay = 0.0f;
		
		delayedFireActivated = true;
		
		FireGraphics();
	}
	
	public void ShowVisuals()
	{
		if( zoomObject != null )
			zoomObject.SetActive(true);
		
		if( zoomCameraObjects != null )
			zoomCameraObjects.SetActive(true);
	}
	
	public void HideVisuals()
	{
		if( zoomObject != null )
			zoomObject.SetActive(false);
		
		if( zoomCameraObjects != null )
			zoomCameraObjects.SetActive(false);
	}
	
	/// <summary>
	/// guiInteraction is dereferenced here, so it must be assigned in the inspector.
	/// </summary>
	private void Awake()
	{
		enableTouchZoom = false;

		weapon = gameObject.GetComponent<Weapon>();
		
		guiInteraction.enabled = false;

		guiInteraction.SetSniperWeapon(this);
		
		// Removing first means the Add below never meets a key already present, so the newest
		// instance for weaponType replaces the old one.
		if (GlobalStatistics.guiBinderWeapons.Remove(weaponType))
		{
			Debug.Log("Removing " + weaponType + " and replacing with new instance, should only be seen on level change");
		}

		GlobalStatistics.guiBinderWeapons.Add(weaponType, this);
	}
	
	void Start () 
	{
        // Without a SniperScope the setup is skipped, so no trigger gets an owner and the bullet
        // code is not bound.
        if(SniperScope.instance == null)
            return;

		foreach( AWeaponTrigger trigger in extraTrigger )
		{
			if( trigger != null )
				trigger.owner = this;
		}

		// The spring's rest position is the model's starting local position.
		if( weapon.weaponModel != null )
			weaponMovementSpring.desiredPosition = weapon.weaponModel.transform.localPosition;
		
		cFireDelay = fireDelay;
		
		if( weapon.muzzleEffect != null )
			muzzleEffects = JERecyclePool.CreateRecyclePool(weapon.muzzleEffect, false, 0, 3);
        
        bulletCode.SetOwner(SniperScope.instance, this);
	}
	
	void Update ()
	{
        if( SniperScope.instance == null)
            return;

		// Only the weapon the scope has selected sways. Movement and mouse delta are scaled by the
		// zoom-dependent movementFactor, and the spring output replaces the model's local
		// position.
		if( weapon.weaponModel != null && SniperScope.instance.CurrentWeapon == this )
		{
			if( FPSMovementController.Singleton != null )
				weaponMovementSpring.AddVelocity(FPSMovementController.WeaponMovement * movementFactor, -1);
			
			weaponMovementSpring.AddVelocity(SniperMouse.Singleton.FrameDelta * movementFactor, -1);
			
			weapon.weaponModel.transform.localPosition = weaponMovementSpring.Update(weapon.weaponModel.transform.localPosition);
		}
		
		// The check runs before the increment. With fireDelay 0.05 and 0.02 s frames, the checked
		// values are 0, 0.02, 0.04 and 0.06, so the bullet fires on the fourth Update after
		// FireLater.
		if( delayedFireActivated )
		{
			if( cFireDelay > fireDelay )
			{
				SniperScope.instance.FireBullet(true);
				cFireDelay = 0.0f;
				delayedFireActivated = false;
			}
			
			cFireDelay += Time.deltaTime;
		}
	}

    public void PowerCharge()
    {
        // Charging needs held breath and a charge mode that allows it; otherwise all charge state
        // is reset.
        if (SniperScope.instance.holdBreath && (chargeMode == ChargeSetting.Always || (chargeMode == ChargeSetting.AimUpOnly && aimUp)))
        {
            SniperScope.instance.chargeTimer += Time.deltaTime;
            SniperScope.instance.shakeStart = powerChargeCurve.Evaluate((SniperScope.instance.chargeTimer) * SniperScope.instance.chargeModifier);

            // shakeStart is capped at 1. Each power level below it fires its reached event once,
            // and the triggered flag keeps it from repeating while charging continues.
            SniperScope.instance.shakeStart = Mathf.Min(SniperScope.instance.shakeStart, 1.0f);

            for (int i = 0; i < powerLevels.Count; i++)
            {
                if (!powerLevels[i].triggered && powerLevels[i].powerLevel < SniperScope.instance.shakeStart)
                {
                    powerLevels[i].onPowerChargedStepReached.Trigger();
                    powerLevels[i].triggered = true;
                }
            }
        }
        else
        {
            // Losing charge fires the ended event only for the levels that had been reached, and
            // clears their flags so they can fire again on the next charge.
            SniperScope.instance.shakeStart = 0;
            SniperScope.instance.chargeTimer = 0.0f;

            for (int i = 0; i < powerLevels.Count; i++)
            {
                if (powerLevels[i].triggered)
                {
                    powerLevels[i].triggered = false;
                    powerLevels[i].onPowerChargedStepEnded.Trigger();
                }
            }
        }

        if (SniperScope.instance.shakeStart > 0)
        {
            if (powerUpScope != null)
            {
                powerUpScope.SetValue(SniperScope.instance.shakeStart);
                // OnFull is called on every charging call while shakeStart is at 1, not only once.
                if(SniperScope.instance.shakeStart >= 1)
                    powerUpScope.OnFull();
            }

            float shakeAmount = SniperScope.instance.shakeAmount;
            // Each axis gets a uniform jitter in [-2·shakeAmount, 2·shakeAmount], scaled by
            // powerShakeCurve at charge × chargeModifier × balanceModifier. It is accumulated into
            // shakeVector and applied as sine- and cosine-modulated mouse rotation.
            shakeVector += new Vector2((Random.Range(0,shakeAmount) * 2 - shakeAmount) * 2, (Random.Range(0,shakeAmount) * 2 - shakeAmount) * 2) * powerShakeCurve.Evaluate((SniperScope.instance.chargeTimer) * SniperScope.instance.chargeModifier * SniperScope.instance.balanceModifier);
            SniperMouse.AddRotation(Mathf.Sin(Time.realtimeSinceStartup * 0.35f) * shakeVector.x * Time.deltaTime, Mathf.Cos(Time.realtimeSinceStartup) * 2 * shakeVector.y * Time.deltaTime);

            // Decay by 0.9 per call keeps the accumulated sway bounded.
            shakeVector *= 0.9f;
        }
        else
        {
            shakeVector = Vector2.zero;
            if (powerUpScope != null)
                powerUpScope.DisableAll();
        }
    }

    public void WeaponReloadStarted()
    {
        if (!reloadStarted)
        {
            foreach (AWeaponTrigger trigger in extraTrigger)
            {
                trigger.WeaponReloadStarted();
            }
            reloadStarted = true;
        }
    }

    public void WeaponReloadEnded()
    {
        if (reloadStarted)
        {
            foreach (AWeaponTrigger trigger in extraTrigger)
            {
                trigger.WeaponReloadEnded();
            }
            reloadStarted = false;
        }
    }

    public void WeaponActive()
    {
        foreach (AWeaponTrigger trigger in extraTrigger)
        {
            trigger.WeaponActive();
        }
    }

    public void WeaponInActive()
    {
        // Hides the touch zoom joystick so it does not stay on screen for another weapon.
        if (touchZoomJoystick != null && touchZoomJoystick.gameObject.activeSelf)
            touchZoomJoystick.gameObject.SetActive(false);

        foreach (AWeaponTrigger trigger in extraTrigger)
        {
            trigger.WeaponInActive();
        }
    }

    public void FireButtonPushed()
    {
        foreach (AWeaponTrigger trigger in extraTrigger)
        {
            trigger.FireButtonPressed();
        }
    }

    public void FireButtonReleased()
    {
        foreach (AWeaponTrigger trigger in extraTrigger)
        {
            trigger.FireButtonReleased();
        }
    }

    /// <summary>
    /// The speed, spread and damage getters all read the shared SniperScope charge timer, so they
    /// report the charge at the moment they are called.
    /// </summary>
    public float GetCurrentWeaponSpeedFactor()
    {
        return powerSpeedCurve.Evaluate((SniperScope.instance.chargeTimer) * SniperScope.instance.chargeModifier);
    }

    public float GetCurrentWeaponSpreadAmount()
    {
        // Spread is the charge curve plus the weapon's base spread; the default curve falls from
        // 0.15 uncharged to 0 at full input.
        return spreadOnCharge.Evaluate((SniperScope.instance.chargeTimer) * SniperScope.instance.chargeModifier * SniperScope.instance.balanceModifier) + weapon.spreadAmount;
    }

    public float GetCurrentWeaponDamageFactor()
    {
        float factor = powerDamageCurve.Evaluate((SniperScope.instance.chargeTimer) * SniperScope.instance.chargeModifier);
        // At full charge, damage is a random value between the curve value and
        // fullyChargedDamageMultiplierMax, for example 1 to 3.5.
        if (SniperScope.instance.shakeStart >= 0.99f)
            factor = Random.Range(factor, fullyChargedDamageMultiplierMax);

        return factor;
    }

	public void FireGraphics()
	{
		if( guiInteraction != null )
			guiInteraction.WeaponFired();

        // Per-zoom muzzle positions take priority over the single muzzlePosition and are indexed
        // by currentZoomLevel.
        if (weapon.muzzleZoomPosition != null && weapon.muzzleZoomPosition.Length > 0)
        {
            JERecyclePool.Create(weapon.muzzleEffect, weapon.muzzleZoomPosition[currentZoomLevel].position, Quaternion.Euler(Vector3.zero));
            bulletCode.SetOwner(SniperScope.instance, this);
        }
        else if (weapon.muzzlePosition != null)
        {
            // The effect faces along the line from the scope camera to the muzzle.
            Quaternion rotation = Quaternion.LookRotation(weapon.muzzlePosition.transform.position - SniperScope.instance.scopeCamera.transform.position, Vector3.up);

            // The pool is created here if Start did not create it.
            if (muzzleEffects == null && weapon.muzzleEffect != null)
            {
                muzzleEffects = JERecyclePool.CreateRecyclePool(weapon.muzzleEffect, false, 0, 3);
                bulletCode.SetOwner(SniperScope.instance, this);
            }
            if (weapon.muzzleEffect != null)
                muzzleEffects.Create(weapon.muzzlePosition.transform.position, rotation);
        }

        if (bulletFiredEffect != null)
        {
            GameObject firedEffect = JERecyclePool.Create(bulletFiredEffect, bulletFiredEffect.transform.position, Quaternion.identity);
            // The spawned instance takes the template's position and rotation, and is kept in
            // lastFireEffect.
            firedEffect.transform.position = bulletFiredEffect.transform.position;
            firedEffect.transform.rotation = bulletFiredEffect.transform.rotation;
            lastFireEffect = firedEffect;
        }
		
		foreach( AWeaponTrigger trigger in extraTrigger )
		{
			trigger.WeaponFired();
		}
	}
	
	/// <summary>
	/// True at the top index, MaxZoomLevels - 1; with 3 levels that is level 2.
	/// </summary>
	public bool MaxZoomReached()
	{
		if( currentZoomLevel >= MaxZoomLevels-1)
			return true;
		
		return false;
	}
	
	/// <summary>
	/// This and ZoomIn and ZoomOut keep cZoomValue at level / MaxZoomLevels (level 2 of 4 gives
	/// 0.5). None of them clamp the level; MaxZoomReached checks the top.
	/// </summary>
	public void ForceZoomLevel(int lvl)
	{
		currentZoomLevel = lvl;
		cZoomValue = (float)currentZoomLevel/(float)MaxZoomLevels;
	}
	
	public void ZoomIn()
	{
		currentZoomLevel++;
		cZoomValue = (float)currentZoomLevel/(float)MaxZoomLevels;
	}
	
	public void ZoomOut()
	{
		currentZoomLevel--;
		cZoomValue = (float)currentZoomLevel/(float)MaxZoomLevels;
	}
	
	public void SetZoomLevel()
	{
        float lastKeyFrame = zoomRecoilCurve.LastKeyFrameTime();

        // Recoil zoom applies while lastFireTime is within half a second past the curve's last
        // key. With the default curve, 0.5 gives 10 and 1.5 or more gives 0.
        if ((lastKeyFrame + 0.5f) > lastFireTime)
            lastZoomAddition = zoomRecoilCurve.Evaluate(lastFireTime);
        else
            lastZoomAddition = 0;

		// Touch zoom resumes at the last touch level, then derives the level from cZoomValue
		// clamped to [1, MaxZoomLevels - 1], so level 0 is never picked here. With 4 levels, 0.6
		// gives 2.4, which becomes 2; 0 gives 1; 1 gives 3.
		if( touchZoomJoystick != null && enableTouchZoom )
        {
            if (lastZoomedInLevel > currentZoomLevel)
                ForceZoomLevel(lastZoomedInLevel);

            int level = (int)Mathf.Min(Mathf.Max(cZoomValue * MaxZoomLevels, 1.0f), MaxZoomLevels - 1);

            if (zoomObject != null)
            {
                // The dial turns in proportion to the level: with 270 degrees and 4 levels, level
                // 2 is 180 degrees, reached gradually by Slerp at zoomTurnSpeed.
                float turn = (maxZoomRotation / (MaxZoomLevels - 1)) * level;
                Quaternion rot = zoomObject.transform.rotation;
                Vector3 euler = rot.eulerAngles;
                rot.eulerAngles = new Vector3(euler.x, rot.eulerAngles.y, turn);

                zoomObject.transform.rotation = Quaternion.Slerp(zoomObject.transform.rotation, rot, Time.deltaTime * zoomTurnSpeed);
            }

            if(!touchZoomJoystick.gameObject.activeSelf)
                touchZoomJoystick.gameObject.SetActive(true);

			// Joystick movement smaller than 0.01 is ignored, and the sum is clamped to 0..1.
			if( Mathf.Abs(touchZoomJoystick.deltaMove.y) > 0.01f )
			{
				cZoomValue += touchZoomJoystick.deltaMove.y;
			}
			
			cZoomValue = Mathf.Min(Mathf.Max(cZoomValue, 0), 1);
			
			level = (int)Mathf.Min(Mathf.Max(cZoomValue * MaxZoomLevels, 1.0f), MaxZoomLevels - 1);
			
			if( level != currentZoomLevel )
			{
				currentZoomLevel = level;
				// The joystick is re-centred on each level change, so the next drag starts fresh.
				touchZoomJoystick.ResetPosition();
			}

            lastZoomedInLevel = currentZoomLevel;
		}
        else if (touchZoomJoystick != null && touchZoomJoystick.gameObject.activeSelf)
            touchZoomJoystick.gameObject.SetActive(false);

        // When aiming is off, the scope is hidden or an item is being thrown, the mouse uses the
        // scope's base sensitivity instead of the per-zoom value.
        if (!SniperScope.instance.enableAim || !SniperScope.instance.showScope || SniperScope.instance.throwItem)
        {
            SniperMouse.Singleton.sensitivty = SniperScope.instance.sensitivity;
        }
        else
            SetCameraLevel();
	}

    private void SetCameraLevel()
    {
        float factor = 1.0f;

        if (SniperScope.instance.holdBreath)
        {
            // Holding breath lowers the factor with breathInOutModifier, down to half at a full
            // breath; a modifier of 0.5 gives 0.5*0.5 + 0.5 = 0.75.
            factor = SniperScope.instance.breathInOutModifier * 0.5f + (factor * (1.0f - SniperScope.instance.breathInOutModifier));
        }

        // An out-of-range level leaves the mouse sensitivity unchanged.
        if (currentZoomLevel >= 0 && currentZoomLevel < sensitivity.Length)
            SniperMouse.Singleton.sensitivty = sensitivity[currentZoomLevel] * factor;
    }
}
