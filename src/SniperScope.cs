/*
 * Runs the player's scoped weapon each frame. It reads the GUI fire button and the aim toggle,
 * decides whether the current weapon may fire, launches travelling bullets or runs a melee sphere
 * check, and applies damage when bullets report hits. Update is the main loop: it picks the bullet
 * from the selected item, handles reload and pause triggers, fires through FireBullet, tweens the
 * health vignette, runs the breath-hold curves and then sets the camera field of view in
 * UpdateGUI. Travelling bullets call back into OnBulletHit, which walks their hits in order and
 * lowers a damage modifier as materials are pierced. The static instance and camera are set in
 * Awake and Start, and the static raycast helpers depend on them.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Base;
using Assets.Scripts.Health;
using Assets.Scripts.System.Common;

public class SniperScope : MonoBehaviour
{
    /// <summary>
    /// Turned on in Start only when JESniperAdditiveGameLoading.flashlightActive is set and this
    /// reference is assigned.
    /// </summary>
    public GameObject flashLight;
    /// <summary>
    /// Target types that DamageObject refuses to damage. Each entry is compared by its integer
    /// value with the TargetType of the ActionBase found on the object.
    /// </summary>
    public Globals.TargetType[] excludes;
    /// <summary>
    /// Pairs of type and exact type. An object is skipped only when both values of one pair match
    /// its ActionBase.
    /// </summary>
    public Group [] groupExcludes;
    //Often used store levels when the power charger should activate
    public int levelReqPowerCharge = 1;
    /// <summary>
    /// Triggered once when the weapon goes from having a bullet ready to not having one.
    /// TriggerFire also checks whether this action is in syncedActions to set skippedFireStart.
    /// </summary>
    public OnTriggerInteraction onWeaponPauseStarted;
    public OnTriggerInteraction onWeaponPauseEnded;
    /// <summary>
    /// Assigned in Awake, so it refers to the SniperScope that woke most recently.
    /// </summary>
    public static SniperScope instance;
    [HideInInspector]
    public Color vignetteColor;
    public Color baseVignetteColor;
    /// <summary>
    /// Vignette alpha used while not aiming, raised to vignetteColor.a when that is larger.
    /// </summary>
    public float baseVignette = 0.33f;
    /// <summary>
    /// Fraction of the remaining vignette difference applied per second. For example, a difference
    /// of 0.5 at speed 1.5 with a frame time of 0.02 moves the value by 0.015 that frame.
    /// </summary>
    public float tweenVignetteSpeed = 1.5f;
    public float transitionTime = 5f;
    public float sensitivity = 4;
    /// <summary>
    /// Field of view that UpdateGUI uses whenever aim is off.
    /// </summary>
    public float normalZoom = 40;
    public float blurMaxSpread = 0.6f;
    [HideInInspector]
    public bool takingDamage = false;
    /// <summary>
    /// Records whether the pause-started trigger has fired. This makes the start and end triggers
    /// alternate, with each firing once per change in bullet readiness.
    /// </summary>
    private bool buttonStatePause = false;
    [HideInInspector]
    public bool hasBeenEnabled = false;
    [HideInInspector]
    public bool enableAimClick = false;
    public bool recoilRecovery = true;
    public float recoilRecStrength = 0.5f;
    /// <summary>
    /// FireBullet draws the vertical recoil from the range between this and recoilMaxAmount, then
    /// multiplies it by recoilFactor, the weapon's recoilModifier and 2. With the defaults and a
    /// modifier of 1, that gives a value between 2 and 4.
    /// </summary>
    public float recoilMinAmount = 1;
    public float recoilMaxAmount = 2;
    public float recoilFactor = 1;
    /// <summary>
    /// The lateral kick is computed as Range(0, this) times 2 minus this. With 0.2 it therefore
    /// falls between -0.2 and 0.2.
    /// </summary>
    public float recoilLatMaxAmount = 0.2f;
    public GameObject joystickControl;
    public bool useTouch;
    /// <summary>
    /// Joystick component taken from joystickControl in Start and handed to SniperMouse as its
    /// touch controller.
    /// </summary>
    private UIJoystick controller;
    public Camera scopeCamera;
    public Camera mainCamera;
    /// <summary>
    /// Copy of mainCamera made in Start. MainCamera, the static raycast helpers and every fire ray
    /// go through it, so they need Start to have run.
    /// </summary>
    static Camera staticMainCamera = null;
    /// <summary>
    /// Found on the main camera in Start, or added there when it is missing.
    /// </summary>
    public static SniperCameraShake shake;
    public GameObject blurScriptHolder;
    public float shakeOnBreathAmount = 0.1f;
    public float shakeFalloff = 0.9f;
    /// <summary>
    /// Base term of the speed factor passed to each travelling bullet. The auto-aim bonus and the
    /// weapon's speed factor are added to it.
    /// </summary>
    public float bulletSpeedFactor = 1;
    /// <summary>
    /// Evaluated while the breath is held, and its value becomes breathInOutModifier. The default
    /// keys rise from 0 to 1 over times 0 to 0.25.
    /// </summary>
    public AnimationCurve breathIn = new AnimationCurve(
                    new Keyframe(0, 0),
                    new Keyframe(0.15f, 0.5f),
                    new Keyframe(0.25f, 1)
                    );
    /// <summary>
    /// Evaluated backwards in time after the breath is released. The default keys fall from 1 to 0
    /// over the same span.
    /// </summary>
    public AnimationCurve breathOut = new AnimationCurve(
                    new Keyframe(0, 1),
                    new Keyframe(0.15f, 0.5f),
                    new Keyframe(0.25f, 0)
                    );
    /// <summary>
    /// Backing field of enableAim. Writing it directly skips the enable and disable triggers, which
    /// Start uses to force one trigger at startup.
    /// </summary>
    public bool _enableAim = false;
    public OnTriggerInteraction onEnableAim;
    public OnTriggerInteraction onDisableAim;
    /// <summary>
    /// Set true while the fire button is pushed. It drives the breath curves and is needed for a
    /// non-automatic weapon to fire when the button is released.
    /// </summary>
    public bool holdBreath = false;
    /// <summary>
    /// breathInDone and breathOutDone mark the breath phases, so each completion clip plays once
    /// per hold and once per release.
    /// </summary>
    bool breathInDone = false;
    bool breathOutDone = true;
    [HideInInspector]
    public float breathInOutModifier = 1;
    /// <summary>
    /// Clock shared by both curves. It counts up during breath-in, jumps to the breath-out curve
    /// length once breath-in finishes, and counts down after release until it is clamped at 0.
    /// </summary>
    float timeToBreath = 0f;
    public JESoundClip breathInComplete;
    public JESoundClip breathOutComplete;
    /// <summary>
    /// Chance per hit, compared with Random.Range(0, 1). With 0 a hit is critical only through
    /// nextHitCritical.
    /// </summary>
    public float criticalStrikeChance = 0;
    /// <summary>
    /// Critical hits multiply damage by a random value in this range, so a base of 100 becomes
    /// between 150 and 550 with the defaults.
    /// </summary>
    public float criticalStrikeMin = 1.5f;
    public float criticalStrikeMax = 5.5f;
    [HideInInspector]
    public int splitBullet = 0;
    [HideInInspector]
    public bool nextHitCritical = false;
    [HideInInspector]
    public bool killShot = false;
    public delegate void NotificationStatus();
    public NotificationStatus OnCriticalHit;
    public NotificationStatus OnFireWeapon;
    public NotificationStatus OnPreFireWeapon;
    [HideInInspector]
    public bool crippleOnHit = false;
    [HideInInspector]
    public JEDamageOverTime damageOverTime = null;
    [HideInInspector]
    public int targetTypesForLuckyBullets = 0;
    [HideInInspector]
    public List<GlobalStatistics.JEItem> itemsBound = new List<GlobalStatistics.JEItem>();
    [HideInInspector]
    public List<SniperTravelBullet> bulletCodes = new List<SniperTravelBullet>();
    [HideInInspector]
    public List<UILabel> itemNbrLabel = new List<UILabel>();
    /// <summary>
    /// Only read in TriggerFire, where it decides whether the weapon skipped its fire start.
    /// </summary>
    List<OnTriggerInteraction> syncedActions = new List<OnTriggerInteraction>();
    /// <summary>
    /// -1 means no item is selected. Otherwise it is a slot index into the parallel item lists.
    /// </summary>
    int selectedItem = -1;
    [HideInInspector]
    public List<ButtonClicked> itemButtonSelection = new List<ButtonClicked>();
    [HideInInspector]
    public List<JEGUIItemBinder> guiItemBinder = new List<JEGUIItemBinder>();
    [HideInInspector]
    public int repeatFireTimes = 1;
    [HideInInspector]
    public bool consumeAmmo = true;
    [HideInInspector]
    public float shakeAmount = 1;
    private float cRecoil = 0;
    /// <summary>
    /// Searched by ActivateGroup, which switches the first group tied to a given skill.
    /// </summary>
    public List<JEFollowGroup> followGroups = new List<JEFollowGroup>();
    /// <summary>
    /// When false, the weapon cannot fire, aim is turned off and the GUI visuals are hidden; a true
    /// throwItem has the same effect.
    /// </summary>
    public bool showScope = true;
    /// <summary>
    /// Together with targetDistance, this lifts the aim point 100 units ahead by targetDistance
    /// times liftFactor, which is 0.1 with the defaults.
    /// </summary>
    public float liftFactor = 0.01f;
    public float targetDistance = 10;
    [HideInInspector]
    public float balanceModifier = 1f;
    [HideInInspector]
    public float chargeModifier = 1f;
    [HideInInspector]
    public float DamageFactor = 1f;
    [HideInInspector]
    public float ReloadSpeedFactor = 1f;
    [HideInInspector]
    public float WeaponRecoveryFactor = 1f;
    /// <summary>
    /// Multiplied with the weapon's own PiercingAbility in OnBulletHit after each hit on a known
    /// material, which shrinks or keeps the damage carried onward.
    /// </summary>
    [HideInInspector]
    public float PiercingAbility = 1f;
    [HideInInspector]
    public float ammoModifier = 1f;
    BlurEffect blurScript;
    private float cTransTime = 0f;
    /// <summary>
    /// Update reads isPushed and isClicked from it and calls CanFire. CheckReload also calls
    /// CanFire on it.
    /// </summary>
    public SniperFireController guiFireButton;
    SniperWeapon cWeapon;
    public bool activateAutoAim = false;
    public bool throwItem = false;
    [HideInInspector]
    public float shakeStart;
    [HideInInspector]
    public float chargeTimer;
    [HideInInspector]
    public int ammoLevel;
    /// <summary>
    /// Buffer reused by the lucky-bullet step in OnBulletHit, so no new list is allocated per hit.
    /// </summary>
    BetterList<GridManager.SphereObject> targets = new BetterList<GridManager.SphereObject>();

    /// <summary>
    /// Returns the camera stored in Start, or null before any scope has started.
    /// </summary>
    public static Camera MainCamera
    {
        get { return staticMainCamera; }
    }

    /// <summary>
    /// The enable trigger fires only on a change from false to true, and the disable trigger only
    /// on a change from true to false. Writing the same value again fires nothing.
    /// </summary>
    public bool enableAim
    {
        set
        {
            if (onEnableAim != null && _enableAim == false && value != false)
            {
                onEnableAim.OnTrigger();
            }
            else if (onDisableAim != null && _enableAim == true && value == false)
            {
                onDisableAim.OnTrigger();
            }
            _enableAim = value;
        }

        get
        {
            return _enableAim;
        }
    }

    /// <summary>
    /// Keeps a forced reload request alive until CheckReload actually starts the reload.
    /// </summary>
    bool hasBeenForced = false;
    /// <summary>
    /// Makes UpdateGUI snap to the zoom target on its first call instead of tweening.
    /// </summary>
    bool firstFrame = true;
    /// <summary>
    /// Field of view before the weapon's zoom addition. It is read from the camera in Start and
    /// then moved by UpdateGUI.
    /// </summary>
    float currentFieldOfView;

    public SniperWeapon CurrentWeapon
    {
        get { return cWeapon; }
        set { cWeapon = value; }
    }

    /// <summary>
    /// One exclusion entry that matches a broad target type and an exact type at the same time.
    /// </summary>
    [System.Serializable]
    public class Group
    {
        public Globals.TargetType excludes;
        public Globals.TargetExactType excludesExact;
    }

    [System.Serializable]
    public class PowerChargeLevels
    {
        [Range(0, 1)]
        public float powerLevel = 0.5f;
        [HideInInspector]
        public bool triggered = false;
        public OnTriggerInteraction onPowerChargedStepReached;
        public OnTriggerInteraction onPowerChargedStepEnded;
    }
    
    /// <summary>
    /// Only the first group whose skill matches is changed, because the loop breaks after it. On
    /// activation the target name is written after Activate is called.
    /// </summary>
    public void ActivateGroup(GlobalStatistics.JESkill.Skills connectedSkill, bool status, string targetName)
    {
        foreach (JEFollowGroup followGroup in followGroups)
        {
            if (followGroup.connectedSkill == connectedSkill)
            {
                if (status == true)
                {
                    followGroup.Activate();
                    followGroup.targetName = targetName;
                }
                else
                {
                    followGroup.DeActivate();
                }
                break;
            }
        }
    }

    /// <summary>
    /// Asks the weapon switcher to recompute factors for the current weapon. Nothing happens when
    /// no weapon is set.
    /// </summary>
    public void NotifiyWeaponOfChange()
    {
        if (CurrentWeapon != null)
        {
            SniperWeaponSwitcher.UpdateWeaponFactors(CurrentWeapon.weapon);
        }
    }

    /// <summary>
    /// Clears the engine pause and restores normal time, so a scene entered while paused starts
    /// running, and registers this scope as the instance.
    /// </summary>
    void Awake()
    {
        splitBullet = 0;
        instance = this;
        JEEnginePause.SystemPaused = false;
        Time.timeScale = 1;
    }

    /// <summary>
    /// Calls ResetInstant on every trigger attached to the button in slot i, which returns its
    /// visuals without a transition.
    /// </summary>
    void ResetStatus(int i)
    {
        OnTriggerInteraction[] triggers = itemButtonSelection[i].gameObject.GetComponents<OnTriggerInteraction>();
        foreach (OnTriggerInteraction trigger in triggers)
        {
            trigger.ResetInstant();
        }
    }

    /// <summary>
    /// Handles one click on an item button. Consumable items are used at once, while other items
    /// toggle as the selected bullet type. For example, clicking slot 2 when slot 2 is already
    /// selected sets selectedItem to -1 and resets its triggers.
    /// </summary>
    public void ClickStatus(ButtonClicked sender, bool Clicked)
    {
        if (Clicked == false)
        {
            return;
        }
        for (int i = 0; i < itemButtonSelection.Count; i++)
        {
            if (itemButtonSelection[i] == sender)
            {
                // A consumable is used only when some of it remains on the level and the thrown
                // object's JEConsumeItem accepts the use.
                if (itemsBound[i].usage == GlobalStatistics.JEItem.UsageForm.Consume)
                {
                    if (itemsBound[i].itemsOnLevel > 0)
                    {
                        JEConsumeItem consume = itemsBound[i].throwItem.GetComponent<JEConsumeItem>();
                        if (consume.Consume() == true)
                        {
                            guiItemBinder[i].onConsumed.Trigger();
                            itemsBound[i].UseItem(1);
                            // The empty trigger fires in the same click that used the last item.
                            if (itemsBound[i].itemsOnLevel <= 0)
                            {
                                guiItemBinder[i].onEmpty.Trigger();
                            }
                        }
                    }
                    // Consumables never stay selected, so the selection is cleared and the button
                    // reset even when nothing was consumed.
                    selectedItem = -1;
                    ResetStatus(i);
                }
                else
                {
                    // Selecting a new slot plays every trigger on its button. Clicking the
                    // selected slot again deselects it.
                    if (selectedItem != i)
                    {
                        selectedItem = i;
                        OnTriggerInteraction[] triggers = itemButtonSelection[i].gameObject.GetComponents<OnTriggerInteraction>();
                        foreach (OnTriggerInteraction trigger in triggers)
                        {
                            trigger.Trigger();
                        }
                    }
                    else
                    {
                        selectedItem = -1;
                        ResetStatus(i);
                    }
                }
            }
            else
            {
                // Every other button is reset, so at most one button shows as selected.
                ResetStatus(i);
            }
        }
        // Clearing the flag makes each click handled once.
        sender.isClicked = false;
    }

    /// <summary>
    /// Needs mainCamera and joystickControl to be assigned, because both are used without null
    /// checks.
    /// </summary>
    void Start()
    {
        if (blurScriptHolder)
        {
            blurScript = blurScriptHolder.GetComponent<BlurEffect>();
        }

        staticMainCamera = mainCamera;
        shake = staticMainCamera.GetComponent<SniperCameraShake>();

        // A shake component is added when the camera lacks one, so the static shake is set after
        // Start.
        if (shake == null)
        {
            staticMainCamera.gameObject.AddComponent<SniperCameraShake>();
            shake = staticMainCamera.GetComponent<SniperCameraShake>();
        }
        controller = joystickControl.GetComponent<UIJoystick>();
        SniperMouse.touchController = controller;

        if (JESniperAdditiveGameLoading.flashlightActive && flashLight != null)
        {
            flashLight.SetActive(true);
        }
        currentFieldOfView = mainCamera.fieldOfView;

        // Inverts the backing field and then writes the inspector value through the property. This
        // fires exactly one of onEnableAim or onDisableAim for the starting state.
        bool enableAimDefined = _enableAim;
        _enableAim = !_enableAim;
        enableAim = enableAimDefined;
    }

    /// <summary>
    /// Marks the weapon as having fired only once until TriggerFireCompleted clears the flag.
    /// skippedFireStart records whether the pause-start action is in syncedActions.
    /// </summary>
    void TriggerFire()
    {
        if (!CurrentWeapon.afterFireTrigger)
        {
            if (syncedActions.Contains(onWeaponPauseStarted) == false)
            {
                CurrentWeapon.skippedFireStart = false;
            }
            else
            {
                CurrentWeapon.skippedFireStart = true;
            }
            CurrentWeapon.afterFireTrigger = true;
        }
    }

    /// <summary>
    /// Clears the fire mark set by TriggerFire so that the next shot can set it again.
    /// </summary>
    void TriggerFireCompleted()
    {
        if (CurrentWeapon.afterFireTrigger == true)
        {
            CurrentWeapon.afterFireTrigger = false;
        }
    }

    /// <summary>
    /// The order matters: bullet and label refresh, reload or fire-button handling, vignette,
    /// weapon visuals, breath, the actual shot, power charge, reload check, then zoom. Every step
    /// except the first early exits needs a current weapon and guiFireButton.
    /// </summary>
    void Update()
	{
        if (JEEnginePause.SystemPaused == true)
        {
            return;
        }
        SniperMouse.useTouch = useTouch;

        // With no weapon the fire button is disabled and the rest of the frame is skipped.
        if (CurrentWeapon == null)
        {
            guiFireButton.isClicked = false;
            guiFireButton.CanFire(false);
            return;
        }

        BulletUsageUpdate();
        bool continueFire = false;
        // Time since the last shot; FireBullet sets it back to 0.
        cWeapon.lastFireTime += Time.deltaTime;

        // While reloading, aim and breath are dropped and the fire button is locked. A pending
        // fire mark is also cleared.
        if (CurrentWeapon.guiInteraction.IsReloading)
        {
            CurrentWeapon.guiInteraction.ShowVisuals();
            CurrentWeapon.WeaponReloadStarted();

            if (CurrentWeapon.hasBeenFired == true)
            {
                TriggerFireCompleted();
                CurrentWeapon.hasBeenFired = false;
            }

            enableAim = false;
            holdBreath = false;
            guiFireButton.isClicked = false;
            guiFireButton.isPushed = false;
            guiFireButton.CanFire(false);
        }
        else if (showScope == true && throwItem == false)
        {
            // A bullet counts as ready only when the weapon says one can be fired and the magazine
            // is not empty.
            bool bulletReady = cWeapon.weapon.PeakFireBullet() && cWeapon.weapon.bulletsInMag > 0;
            if (CurrentWeapon.hasBeenFired == true && bulletReady == true)
            {
                TriggerFireCompleted();
                CurrentWeapon.hasBeenFired = false;
            }
            else
            {
                if (holdBreath == false)
                {
                    if (bulletReady == true)
                    {
                        TriggerFireCompleted();
                    }
                }
            }
            CurrentWeapon.WeaponReloadEnded();

            // Fires pause-ended when a bullet becomes ready again and pause-started when it stops
            // being ready. buttonStatePause keeps each to one call per change.
            if (bulletReady == true)
            {
                if (buttonStatePause == true)
                {
                    onWeaponPauseEnded.Trigger();
                    buttonStatePause = false;
                }
            }
            else if (buttonStatePause == false)
            {
                onWeaponPauseStarted.Trigger();
                buttonStatePause = true;
            }

            // Restores aim that was on before the scope was hidden or before a reload.
            if (hasBeenEnabled == true)
            {
                enableAim = true;
            }

            if (enableAimClick == true)
            {
                enableAim = !enableAim;
                hasBeenEnabled = enableAim;
                enableAimClick = false;
            }
            // Non-automatic weapons fire when the button is released after being held: the push
            // sets holdBreath, and a later frame with isClicked and no push starts the shot.
            // Automatic weapons fire on every frame the button is pushed.
            if ((guiFireButton != null) && (cWeapon.weapon.PeakFireBullet()))
            {
                guiFireButton.CanFire(enableAim);

                if (holdBreath == true && guiFireButton.isPushed == false && guiFireButton.isClicked == true)
                {
                    cWeapon.FireButtonPushed();
                    if (cWeapon.weapon.fireMode != Weapon.FireType.Automatic)
                    {
                        continueFire = true;
                        TriggerFire();
                    }

                    holdBreath = false;
                    guiFireButton.isClicked = false;
                }
                else if (guiFireButton.isPushed == true)
                {
                    if (cWeapon.weapon.fireMode == Weapon.FireType.Automatic)
                    {
                        continueFire = true;
                        TriggerFire();
                    }
                    else
                    {
                        cWeapon.FireButtonPushed();
                    }
                    holdBreath = true;
                    guiFireButton.isClicked = false;
                }
                else
                {
                    holdBreath = false;
                }
            }
            else if (cWeapon.weapon.fireMode != Weapon.FireType.Automatic)
            {
                guiFireButton.CanFire(false);
            }
        }
        else
        {
            // The scope is hidden or an item is being thrown. Aim is switched off, but remembered
            // so it can come back.
            guiFireButton.CanFire(false);
            if (enableAim == true)
            {
                hasBeenEnabled = true;
            }
            enableAim = false;
        }

        // The weapon is told about the release on every frame the button is not pushed, not only
        // on the frame it changes.
        if (guiFireButton.isPushed == false)
        {
            cWeapon.FireButtonReleased();
        }

        if (takingDamage == false)
        {
            float alphaDiff = 0f;
            float targetAlpha = 0f;
            Vector3 colorDiff = Vector3.zero;
            // Colour distance between the target vignette colour and the current one, in RGB only.
            colorDiff = (new Vector3(vignetteColor.r, vignetteColor.g, vignetteColor.b) - new Vector3(SniperHealth.Current.vignette.color.r, SniperHealth.Current.vignette.color.g, SniperHealth.Current.vignette.color.b));

            if (enableAim == true && showScope == true && throwItem == false)
            {
                alphaDiff = Mathf.Max(vignetteColor.a, CurrentWeapon.vignetteAlpha) - SniperHealth.Current.vignette.alpha;
                targetAlpha = Mathf.Max(vignetteColor.a, CurrentWeapon.vignetteAlpha);
            }
            else
            {
                alphaDiff = Mathf.Max(vignetteColor.a, baseVignette) - SniperHealth.Current.vignette.alpha;
                targetAlpha = Mathf.Max(vignetteColor.a, baseVignette);
            }
            // Moves the alpha toward its target by a share of the gap, and snaps to the target
            // once the gap is 0.01 or less.
            if (Mathf.Abs(alphaDiff) > 0.01f)
            {
                SniperHealth.Current.vignette.alpha += alphaDiff * tweenVignetteSpeed * Time.deltaTime;
            }
            else
            {
                SniperHealth.Current.vignette.alpha = targetAlpha;
            }

            // A squared distance above 0.1, which is an RGB distance of about 0.316, keeps
            // tweening. Closer colours snap to vignetteColor. The tweened alpha is always carried
            // into the colour.
            if (colorDiff.sqrMagnitude > 0.1f)
            {
                Color tColor = SniperHealth.Current.vignette.color;
                tColor.r += colorDiff.x * tweenVignetteSpeed * Time.deltaTime;
                tColor.g += colorDiff.y * tweenVignetteSpeed * Time.deltaTime;
                tColor.b += colorDiff.z * tweenVignetteSpeed * Time.deltaTime;
                tColor.a = SniperHealth.Current.vignette.alpha;
                SniperHealth.Current.vignette.color = tColor;
            }
            else
            {
                Color tColor = vignetteColor;
                tColor.a = SniperHealth.Current.vignette.alpha;
                SniperHealth.Current.vignette.color = tColor;
            }
        }

        if (enableAim == true && showScope == true && throwItem == false)
        {
            CurrentWeapon.ShowVisuals();
            CurrentWeapon.guiInteraction.ShowVisuals();
        }
        else
        {
            // The weapon model is hidden when aim is off, but it stays visible during a reload
            // unless the weapon asks to be hidden on reload.
            if (CurrentWeapon.hideWeaponOnReload || CurrentWeapon.guiInteraction.IsReloading == false)
            {
                CurrentWeapon.HideVisuals();
            }
            if (showScope == false || throwItem == true)
            {
                CurrentWeapon.guiInteraction.HideVisuals();
                guiFireButton.isClicked = false;
                guiFireButton.CanFire(false);
            }
        }

        // For example, holding for 0.1 with the default curves gives a modifier of 0.5 partway in.
        // After 0.25 the in-clip plays and the clock jumps to the breath-out length, so a release
        // starts the out curve from its end and counts down to 0.
        if (holdBreath == true)
        {
            timeToBreath += Time.deltaTime;
            breathInOutModifier = 1;
            if (breathInDone == false && breathIn.AnimationCurveTotalTime() > timeToBreath)
            {
                breathInOutModifier = breathIn.Evaluate(timeToBreath);
            }
            else
            {
                if (breathInDone == false)
                {
                    if (breathInComplete != null)
                    {
                        breathInComplete.PlayClip();
                    }
                    breathInDone = true;
                    breathOutDone = false;
                    timeToBreath = breathOut.AnimationCurveTotalTime();
                }
                else
                {
                    timeToBreath = breathOut.AnimationCurveTotalTime();
                }
            }
        }
        else
        {
            // On release the clock runs down through the out curve. When it falls below 0, the out
            // clip plays once and the clock is held at 0.
            breathInDone = false;
            breathInOutModifier = 1;
            timeToBreath -= Time.deltaTime;
            if (breathOutDone == false && timeToBreath >= 0)
            {
                breathInOutModifier = breathOut.Evaluate(timeToBreath);
            }
            else
            {
                if (breathOutDone == false)
                {
                    if (breathOutComplete != null)
                    {
                        breathOutComplete.PlayClip();
                    }
                    breathOutDone = true;
                    timeToBreath = 0;
                }
                else
                {
                    timeToBreath = 0;
                }
            }
        }

        // A shot starts only when the weapon accepts the fire request, which may use ammo. Weapons
        // with a fire delay call back later through FireLater instead of firing now.
        if (continueFire == true && CurrentWeapon.clicked == false)
        {
            if (cWeapon.weapon.FireBullet(false, consumeAmmo))
            {
                if (OnPreFireWeapon != null)
                {
                    OnPreFireWeapon();
                }

                CurrentWeapon.hasBeenFired = true;
                CurrentWeapon.clicked = true;
                
                if (CurrentWeapon.fireDelay <= 0)
                {
                    FireBullet(false);
                }
                else
                {
                    CurrentWeapon.FireLater();
                }
            }
        }

        // Power charge runs every frame once the level requirement is met, whether or not the
        // player is aiming.
        if (GlobalStatistics.level >= levelReqPowerCharge)
        {
            CurrentWeapon.PowerCharge();
        }

        CheckReload(false);
        CurrentWeapon.guiInteraction.SetBullets(cWeapon.weapon.bulletsInMag);

        // For non-automatic weapons, clicked stays set after the frame that fired, so a new shot
        // needs a frame without a fire request first.
        if (continueFire == false || cWeapon.weapon.fireMode == Weapon.FireType.Automatic)
        {
            CurrentWeapon.clicked = false;
        }

        CurrentWeapon.SetZoomLevel();
        UpdateGUI();
	}

    /// <summary>
    /// Damages everything that has a health component within a sphere of radius 2 placed 1 unit
    /// along the aim ray from the weapon origin. Each top-level object is counted once.
    /// </summary>
    public void FireMelee(bool firedLater)
    {
        Ray ray = staticMainCamera.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0));
        if (CurrentWeapon.weapon.bulletOriginPosition != null)
        {
            ray.origin = CurrentWeapon.weapon.bulletOriginPosition.position;
        }

        Collider[] hitColliders = Physics.OverlapSphere(ray.origin + (ray.direction * 1f), 2f);
        // Several colliders can belong to one object, so top parents already handled are skipped
        // to avoid hitting the same object twice.
        List<GameObject> damagedObjects = new List<GameObject>();
        for (int i = 0; i < hitColliders.Length; i++)
        {
            if (hitColliders[i].gameObject == null)
            {
                continue;
            }
            GameObject topParent = Globals.GetTopParent(hitColliders[i].gameObject);
            if (damagedObjects.Contains(topParent) == true)
            {
                continue;
            }
            damagedObjects.Add(topParent);

            if (DamageObject(topParent) == false)
            {
                continue;
            }

            HealthBase health;
            if (Globals.GetHealthOnObject(hitColliders[i].gameObject, out health))
            {
                HealthZoneDamage hzd;
                // A null zone request asks the health for its general damage zone. With no zone,
                // the damage goes straight to the health.
                hzd = health.GetHealthDamageZone(null);
                JEMaterialManager.MaterialType materialType = Globals.GetMaterialType(topParent);
                // The weapon's own material table is tried first, then the global one.
                JEMaterialManager material = CurrentWeapon.weapon.MaterialDictionary.GetMaterial(materialType, Globals.AffectingAction.Bullet);
                if (material == null)
                {
                    material = Globals.MaterialDictionary.GetMaterial(materialType, Globals.AffectingAction.Bullet);
                }

                if (material != null)
                {
                    Vector3 pos = hitColliders[i].gameObject.transform.position;
                    Quaternion q = Quaternion.LookRotation(scopeCamera.transform.position - pos, Vector3.up);
                    material.InstantiateHitEffect(pos, q);
                    material.PlaySound(pos);
                }

                // Base damage times the weapon damage factor times the current bullet's
                // normal-damage factor, with no distance falloff.
                float damage = CurrentWeapon.weapon.damage * CurrentWeapon.weapon.DamageFactor * CurrentWeapon.bulletCode.factorNormalDamage;

                if (nextHitCritical == true || UnityEngine.Random.Range(0, 1f) < criticalStrikeChance)
                {
                    damage *= UnityEngine.Random.Range(criticalStrikeMin, criticalStrikeMax);
                    if (OnCriticalHit != null)
                    {
                        OnCriticalHit();
                    }
                }

                AttackBase act;
                Globals.GetAttackOnObject(hitColliders[i].gameObject, out act);
                EnemyAttack attack = act as EnemyAttack;
                if (attack != null)
                {
                    // A stun sets the stun animation, stops walking and keeps the longer of the
                    // new and existing slow durations.
                    if (CurrentWeapon.bulletCode.stunTime > 0)
                    {
                        attack.stunAnimation = CurrentWeapon.bulletCode.stunTransition;
                        attack.walkSpeedFactor = 0;
                        attack.walkSpeedAffectDuration = Mathf.Max(CurrentWeapon.bulletCode.stunTime, attack.walkSpeedAffectDuration);
                    }
                }

                if (hzd == null)
                {
                    health.DoDamage(damage);
                }
                else
                {
                    hzd.CarryDeath = Globals.DeathType.Normal;
                    hzd.Damage = damage;
                    health.DoDamage(hzd);
                    GlobalStatistics.SniperHit(topParent, hzd);
                }
            }
        }

        // Graphics are skipped when the swing was triggered later, because the delayed path
        // handles them itself.
        if (!firedLater)
        {
            CurrentWeapon.FireGraphics();
        }
    }

    /// <summary>
    /// Fires a bullet looked up by id, owned by this scope with the weapon looked up by id. The x
    /// component of speedDamage is the speed factor and y is the damage modifier.
    /// </summary>
    public void FireMultiplayerBullet(Vector3 origin, Vector3 direction, Vector3 speedDamage, int bulletType, int weaponType)
    {
        Ray ray = new Ray();
        ray.origin = origin;
        ray.direction = direction;

        SniperWeapon weap = JEMultiplayerReferenceManager.GetWeaponById(weaponType);
        SniperTravelBullet bullet = JEMultiplayerReferenceManager.GetBulletById(bulletType);
        bullet.SetOwner(this, weap);
        bullet.FireBullet(ray, speedDamage.x, speedDamage.y);
    }

    /// <summary>
    /// Melee weapons branch off at once. For ranged weapons, each of repeatFireTimes volleys fires
    /// splitBullet plus bulletsFiredPerShot rays, uses one selected item when the weapon allows
    /// other bullets, and applies recoil per volley. For example, a splitBullet of 2 with 1 bullet
    /// per shot gives 3 rays per volley.
    /// </summary>
    public void FireBullet(bool firedLater)
    {
        if (CurrentWeapon.weapon.attackType == Globals.AttackType.Melee)
        {
            FireMelee(firedLater);
            return;
        }
        SniperTravelBullet bullet = BulletUsageUpdate();
        for (int k = 0; k < repeatFireTimes; k++)
        {
            GlobalStatistics.FireBullet();
            // If the selected item has run out, the selection is dropped and the weapon's own
            // bullet is used for the rest of the shot.
            if (this.selectedItem >= 0)
            {
                if (this.itemsBound[selectedItem].itemsOnLevel <= 0)
                {
                    this.ResetStatus(this.selectedItem);
                    this.selectedItem = -1;
                    bullet = BulletUsageUpdate();
                }
                else
                {
                    if (CurrentWeapon.allowOtherBullets == true)
                    {
                        this.itemsBound[selectedItem].UseItem(1);
                        if (this.itemsBound[selectedItem].itemsOnLevel <= 0)
                        {
                            guiItemBinder[selectedItem].onEmpty.Trigger();
                        }
                    }
                }
            }

            for (int i = 0; i < splitBullet + CurrentWeapon.weapon.bulletsFiredPerShot; i++)
            {
                Ray rayCast;
                // The first volley aims at the screen centre. Volley k aims k times 2.5% of the
                // screen height higher.
                if (k == 0)
                {
                    rayCast = staticMainCamera.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0));
                }
                else
                {
                    rayCast = staticMainCamera.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f + Screen.height * 0.025f * k, 0));
                }

                // Every ray after the first in a volley counts as an extra shot and is aimed at a
                // random point within 5% of the screen size around the centre.
                if (i > 0)
                {
                    GlobalStatistics.FireBullet();
                    float xRaiseModifier = UnityEngine.Random.Range(-1, 1f);
                    float yRaiseModifier = UnityEngine.Random.Range(-1, 1f);

                    rayCast = staticMainCamera.ScreenPointToRay(new Vector3(Screen.width * 0.5f + (xRaiseModifier * (Screen.width * 0.05f)), Screen.height * 0.5f + (yRaiseModifier * (Screen.height * 0.05f)), 0));
                }

                Ray ray = new Ray();
                // Bullets start from the weapon's muzzle when one is set. Otherwise they start
                // from the camera ray origin, but the direction is always measured from the
                // camera.
                if (CurrentWeapon.weapon.bulletOriginPosition != null)
                {
                    ray.origin = CurrentWeapon.weapon.bulletOriginPosition.position;
                }
                else
                {
                    ray.origin = rayCast.origin;
                }

                // The aim point is taken 100 units down the ray and lifted, then turned into the
                // bullet direction.
                Vector3 targetPosition = rayCast.origin + rayCast.direction * 100;
                targetPosition.y += targetDistance * liftFactor;
                ray.direction = (targetPosition - rayCast.origin).normalized;

                float spreadAmount = CurrentWeapon.GetCurrentWeaponSpreadAmount();

                // The random circle point is multiplied by the spread amount and then again when
                // added to the angles. A spread of 2 therefore moves each axis by up to 4 degrees.
                if (spreadAmount > 0.01f)
                {
                    Vector2 insideRing = UnityEngine.Random.insideUnitCircle * spreadAmount;
                    Quaternion q = Quaternion.LookRotation(ray.direction, Vector3.up);
                    Vector3 euler = q.eulerAngles;
                    euler.x += insideRing.x * spreadAmount;
                    euler.y += insideRing.y * spreadAmount;

                    q.eulerAngles = euler;
                    ray.direction = (q * Vector3.forward);
                }

                // Auto-aim adds 10 to the bullet speed factor.
                float aaFactor = 0;
                if (activateAutoAim == true)
                {
                    aaFactor = 10;
                }

                // For example, a splitBullet of 5 with 2 repeats gives 0.75 times 0.9, which is
                // 0.675.
                float bulletFiredFactor = 1;

                if (splitBullet > 4)
                {
                    bulletFiredFactor = 0.75f;
                }

                if (repeatFireTimes > 1)
                {
                    bulletFiredFactor *= 0.9f;
                }

                float damageFactor = CurrentWeapon.GetCurrentWeaponDamageFactor();
                float speedFactor = bulletSpeedFactor + aaFactor + CurrentWeapon.GetCurrentWeaponSpeedFactor();
                // A weapon damage factor of 0 leaves only the fired factor, and a factor of 0.5
                // raises it by half.
                float fallDamageModifier = bulletFiredFactor * (1 + damageFactor);
                bullet.FireBullet(ray, speedFactor, fallDamageModifier);

                if (JEMultiplayerReferenceManager.Instance != null && JEMultiplayerReferenceManager.Instance.debug == true)
                {
                    FireMultiplayerBullet(ray.origin, ray.direction, new Vector3(speedFactor, 0, 0), JEMultiplayerReferenceManager.GetIdByBullet(bullet), JEMultiplayerReferenceManager.GetIdByWeapon(CurrentWeapon));
                }
            }
            if (!firedLater)
            {
                CurrentWeapon.FireGraphics();
            }

            // Recoil is applied once per volley, not once per ray.
            float totalShakeAmount = UnityEngine.Random.Range(recoilMinAmount, recoilMaxAmount) * recoilFactor * CurrentWeapon.recoilModifier * 2;
            SniperMouse.Recoil(totalShakeAmount, UnityEngine.Random.Range(0, recoilLatMaxAmount) * 2 - recoilLatMaxAmount);
        }

        if (OnFireWeapon != null)
        {
            OnFireWeapon();
        }
        cWeapon.lastFireTime = 0;
    }

    /// <summary>
    /// Updates every item count label whose text differs from the stored count. It returns the
    /// selected item's bullet, owned by this scope, when the weapon allows other bullets, and
    /// otherwise the weapon's own bullet.
    /// </summary>
    public SniperTravelBullet BulletUsageUpdate()
    {
        SniperTravelBullet bullet = CurrentWeapon.bulletCode;
        for (int i = 0; i < itemNbrLabel.Count; i++)
        {
            if (itemNbrLabel[i].text != itemsBound[i].itemsOnLevel.ToString())
            {
                itemNbrLabel[i].text = itemsBound[i].itemsOnLevel.ToString();
            }
        }
        if (CurrentWeapon.allowOtherBullets == true && selectedItem >= 0)
        {
            bullet = bulletCodes[selectedItem];
            bullet.SetOwner(this, CurrentWeapon);
        }

        return bullet;
    }

    /// <summary>
    /// When the requested slot differs from the selection, the first clicked button in that slot,
    /// or any slot when the request is negative, becomes selected and keeps its visuals. Every
    /// other button is reset.
    /// </summary>
    void UpdateSelectedItem(int itemnbr)
    {
        for (int i = 0; i < itemButtonSelection.Count; i++)
        {
            if (selectedItem != itemnbr)
            {
                if (i == itemnbr || itemnbr < 0)
                {
                    if (itemButtonSelection[i].isClicked == true)
                    {
                        selectedItem = i;
                        continue;
                    }
                }
            }

            OnTriggerInteraction[] triggers = itemButtonSelection[i].gameObject.GetComponents<OnTriggerInteraction>();
            foreach (OnTriggerInteraction trigger in triggers)
            {
                trigger.ResetInstant();
            }
        }
    }

    /// <summary>
    /// Processes the hits of one bullet step in order and returns false once the remaining damage
    /// falls below 1, which stops the bullet. damageModifierPost receives the reduced modifier only
    /// when every hit is processed. countHit makes the hit statistic count once per bullet.
    /// </summary>
    public bool OnBulletHit(RaycastHit[] hits, int hitcount, SniperTravelBullet.Bullet bullet, float damageModifierPrior, out float damageModifierPost, ref bool countHit, GameObject impactPrefab)
    {
        float currentDamageModifier = damageModifierPrior;
        damageModifierPost = damageModifierPrior;
        // A bullet that hit nothing keeps flying with its modifier unchanged.
        if (hits == null)
        {
            return true;
        }
        
        for (int i = 0; i < hitcount; i++)
        {
            RaycastHit raycastHit = hits[i];

            GameObject hitObj = hits[i].collider.gameObject;
            Vector3 contact = hits[i].point;

            JEMaterialManager.MaterialType materialType = Globals.GetMaterialType(hitObj);
            // Material lookup goes from the bullet owner's table, to the weapon's table, to the
            // global table.
            JEMaterialManager material = bullet.owner.MaterialDictionary.GetMaterial(materialType, bullet.action);
            
            if (material == null)
            {
                material = bullet.weapon.weapon.MaterialDictionary.GetMaterial(materialType, bullet.action);
            }
            if (material == null)
            {
                material = Globals.MaterialDictionary.GetMaterial(materialType, bullet.action);
            }

            if (impactPrefab != null)
            {
               JERecyclePool.Create(impactPrefab, contact, Quaternion.identity, -1);
            }

            // Damage, effects and hit triggers are applied only when the collider's object has a
            // Rigidbody, but the damage reduction below applies to every hit.
            if (hitObj != null && hitObj.GetComponent<Rigidbody>() != null)
            {
                Quaternion hitRotation = Quaternion.LookRotation(scopeCamera.transform.position - contact, Vector3.up);

                if ((hitObj.gameObject) != null)
                {
                    GameObject gameObjectParent = hitObj.gameObject;
                    gameObjectParent = Globals.GetTopParent(hitObj.gameObject);

                    // Only objects carrying SniperCountHit, on the top parent or a child, count
                    // toward the total hits.
                    if (countHit == false)
                    {
                        SniperCountHit sch = gameObjectParent.GetComponent<SniperCountHit>();
                        if (sch == null)
                        {
                            sch = gameObjectParent.GetCachedComponentInChildren<SniperCountHit>();
                        }

                        if (sch != null)
                        {
                            countHit = true;
                            GlobalStatistics.TotalHits++;
                        }
                    }

                    HealthBase hb = gameObjectParent.GetCachedComponentInChildren<HealthBase>();
                    EnemyAttack ea = gameObjectParent.GetCachedComponentInChildren<EnemyAttack>();
                    OnTriggerInteraction[] hitTriggers = gameObjectParent.GetCachedComponentsInChildren<OnTriggerInteraction>(true);
                    if (hitTriggers.Length > 0)
                    {
                        for (int q = 0; q < hitTriggers.Length; q++)
                        {
                            // Each trigger under the object fires only if it lists this bullet's
                            // action.
                            if (hitTriggers[q].actionTrigger.Contains(bullet.action))
                            {
                                hitTriggers[q].OnTrigger();
                            }
                        }
                    }

                    if (material != null)
                    {
                        material.InstantiateHitEffect(contact, hitRotation);
                        material.InstantiateBulletDecal(hitObj, contact, raycastHit, hitRotation);
                        material.PlaySound(contact);
                    }

                    HealthZoneDamage hzd = null;

                    float distanceFallOff = 1f;
                    if (bullet.weapon != null)
                    {
                        // Falloff is looked up on the weapon's curve by the distance the bullet
                        // has travelled.
                        distanceFallOff = bullet.weapon.damageDistanceFallOff.Evaluate(bullet.distanceTraveled);
                    }

                    // For example, weapon damage of 80, a modifier of 1, a damage factor of 1, a
                    // bullet factor of 1 and a falloff of 0.5 gives 40 before any critical hit or
                    // kill shot.
                    float damage = bullet.weapon.weapon.damage * currentDamageModifier * bullet.weapon.weapon.DamageFactor * bullet.factorNormalDamage * distanceFallOff;

                    if (nextHitCritical == true || UnityEngine.Random.Range(0, 1f) < criticalStrikeChance)
                    {
                        damage *= UnityEngine.Random.Range(criticalStrikeMin, criticalStrikeMax);
                        if (OnCriticalHit != null)
                        {
                            OnCriticalHit();
                        }
                    }

                    if (killShot == true)
                    {
                        damage *= 4;
                    }

                    if (ea != null)
                    {
                        if (crippleOnHit == true)
                        {
                            // Crippling halves only a speed that is still above zero, so a stunned
                            // enemy stays at 0.
                            if (ea.walkSpeedFactor > 0)
                            {
                                ea.walkSpeedFactor *= 0.5f;
                                ea.walkSpeedAffectDuration = 10;
                            }
                        }

                        if (bullet.stunTime > 0)
                        {
                            ea.stunAnimation = bullet.stunTransition;
                            ea.walkSpeedFactor = 0;
                            ea.walkSpeedAffectDuration = Mathf.Max(bullet.stunTime, ea.walkSpeedAffectDuration);
                        }
                    }

                    // Dead targets and excluded targets take no damage; excluded targets are still
                    // recorded as hits with a null zone.
                    if (hb != null && this.DamageObject(gameObjectParent) == true)
                    {
                        if (hb.IsDead == false)
                        {
                            hzd = hb.GetHealthDamageZone(hitObj.gameObject);
                            if (hzd == null)
                            {
                                hb.DoDamage(damage);
                            }
                            else
                            {
                                hzd.Damage = damage;
                                if (hzd.Zone == Globals.HitZones.Head)
                                {
                                    hzd.CarryDeath = Globals.DeathType.HeadShot;
                                }
                                else
                                {
                                    hzd.CarryDeath = Globals.DeathType.Normal;
                                }

                                // A death type on the bullet owner overrides the head or normal
                                // death chosen above.
                                if (bullet.owner.tagDeath != Globals.DeathType.None)
                                {
                                    hzd.CarryDeath = bullet.owner.tagDeath;
                                }

                                if (bullet.damageOverTime != null)
                                {
                                    bullet.damageOverTime.ActivateGraphics(hb, hb.gameObject);
                                }
                                if (hzd.Zone != Globals.HitZones.NotSpecific && damageOverTime != null)
                                {
                                    // The effect is added only when no copy made from this creator
                                    // is already on the target.
                                    if (hb.damageOverTime.Find(r => r.creator == damageOverTime) == null)
                                    {
                                        hb.damageOverTime.Add(damageOverTime.Copy());
                                    }
                                }

                                // Picks a random target within 50 of the projectile among the
                                // matching types. If that pick is the target just hit, the
                                // neighbouring index is used instead, and the bullet is turned
                                // toward the chosen target's TorsoBox, or its own transform if it
                                // has none. This needs at least two targets in range.
                                if (targetTypesForLuckyBullets != 0)
                                {
                                    GridManager.BetterTargets(targetTypesForLuckyBullets, targets);
                                    BetterList<GridManager.SphereObject> objectsInRange = GridManager.FindAllInRange(targets, bullet.projectile, 50);
                                    if (objectsInRange.size > 1)
                                    {
                                        int targetCount = objectsInRange.size;
                                        int randomTarget = UnityEngine.Random.Range(0, targetCount);
                                        HealthBase hBase;
                                        Globals.GetHealthOnObject(objectsInRange[randomTarget].gameObject, out hBase);
                                        if (hBase == hb)
                                        {
                                            if (randomTarget == 0)
                                            {
                                                randomTarget++;
                                            }
                                            else
                                            {
                                                randomTarget--;
                                            }
                                            Globals.GetHealthOnObject(objectsInRange[randomTarget].gameObject, out hBase);
                                        }
                                        Transform directionTowards = Globals.GetTopParent(hBase.gameObject).transform.Search("TorsoBox");
                                        if (directionTowards == null)
                                        {
                                            directionTowards = hBase.gameObject.transform;
                                        }
                                        Ray newBulletRay = new Ray();
                                        newBulletRay.direction = (directionTowards.position - bullet.projectile.transform.position).normalized;
                                        bullet.ray = newBulletRay;
                                    }
                                }

                                hb.DoDamage(hzd);
                            }

                            GlobalStatistics.SniperHit(gameObjectParent, hzd);
                        }
                    }
                    else
                    {
                        GlobalStatistics.SniperHit(gameObjectParent, hzd);
                    }

                    // Pushes the hit body along the camera's forward axis with a force of 100
                    // times the current modifier, applied at the contact point.
                    if (hitObj.GetComponent<Rigidbody>() != null)
                    {
                        hitObj.GetComponent<Rigidbody>().AddForceAtPosition(mainCamera.transform.forward * 100 * currentDamageModifier, contact);
                    }
                }
            }

            // For example, a material modifier of 0.5 with both piercing values at 1 halves the
            // modifier. A weapon damage of 50 then carries 25 onward, and the bullet stops once
            // the product is below 1.
            if (material != null)
            {
                currentDamageModifier *= material.DamageModifier;
            }

            if (material != null)
            {
                currentDamageModifier *= bullet.weapon.weapon.PiercingAbility * PiercingAbility;
            }
            
            if (bullet.weapon.weapon.damage * currentDamageModifier < 1)
            {
                return false;
            }
        }
        damageModifierPost = currentDamageModifier;
        return true;
    }

    /// <summary>
    /// Returns false when the object's ActionBase matches any excluded type or group. Objects
    /// without an ActionBase, or scopes with no exclusion arrays, always return true.
    /// </summary>
    public bool DamageObject(GameObject obj)
    {

        if (excludes != null || groupExcludes != null)
        {
            ActionBase actb;

            if (Globals.GetActionOnObject(obj, out actb))
            {
                if (excludes != null)
                {
                    for (int i = 0; i < excludes.Length; i++)
                    {
                        if ((int)excludes[i] == actb.TargetType)
                        {
                            return false;
                        }
                    }
                }

                if (groupExcludes != null)
                {
                    for (int j = 0; j < groupExcludes.Length; j++)
                    {
                        if ((int)groupExcludes[j].excludes == actb.TargetType && groupExcludes[j].excludesExact == actb.exactType)
                        {
                            return false;
                        }
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// A full magazine never reloads. Otherwise a reload starts when the magazine is empty, or when
    /// one was forced now or earlier. A forced request stays pending until a reload can actually
    /// begin, and the reload time comes from the weapon.
    /// </summary>
    public void CheckReload(bool force)
    {
        if (cWeapon.weapon.bulletsInMag >= cWeapon.weapon.maxBulletsInMag)
        {
            return;
        }

        if (force == true)
        {
            hasBeenForced = true;
        }
        if (hasBeenForced == false)
        {
            if (cWeapon.weapon.bulletsInMag > 0)
            {
                return;
            }
        }

        if (CurrentWeapon.guiInteraction.IsReloading == false)
        {
            if (cWeapon.weapon.PeakFireBullet())
            {
                guiFireButton.CanFire(false, force);
                CurrentWeapon.guiInteraction.SetReloading(cWeapon.weapon.ReloadTime());
                GlobalStatistics.Reloads++;
                hasBeenForced = false;
            }
        }
    }

    /// <summary>
    /// While aiming, moves the field of view toward the weapon's current zoom level by at most
    /// zoomTransitionSpeed per second, or snaps on the first frame or when the speed is near zero.
    /// When not aiming it uses normalZoom. The weapon's zoom addition is added on top when the
    /// camera is written.
    /// </summary>
    void UpdateGUI()
    {
        if (enableAim == true)
        {
            if (CurrentWeapon.zoomTransitionSpeed <= 0.01f || firstFrame == true)
            {
                currentFieldOfView += CurrentWeapon.ZoomLevels[CurrentWeapon.currentZoomLevel] - currentFieldOfView;
            }
            else
            {
                // For example, at speed 30 with a 0.02 frame, the view moves by at most 0.6 toward
                // the target.
                float change = CurrentWeapon.zoomTransitionSpeed * Time.deltaTime;
                float absoluteChange = CurrentWeapon.ZoomLevels[CurrentWeapon.currentZoomLevel] - currentFieldOfView;
                float relativeChange = 0;
                if (absoluteChange > 0.01f)
                {
                    relativeChange = Mathf.Min(absoluteChange, change);
                }
                else if (absoluteChange < 0.01f)
                {
                    relativeChange = Mathf.Max(absoluteChange, -change);
                }

                currentFieldOfView += relativeChange;
            }
        }
        else
        {
            if (firstFrame == false)
            {
                currentFieldOfView = normalZoom;
            }
            currentFieldOfView += normalZoom - currentFieldOfView;
        }
        firstFrame = false;

        if (CurrentWeapon != null)
        {
            mainCamera.fieldOfView = currentFieldOfView + CurrentWeapon.lastZoomAddition;
        }
    }

    /// <summary>
    /// Casts up to 1000 units through a screen point and returns the hits sorted nearest first. It
    /// returns null while the GUI is active.
    /// </summary>
    public static RaycastHit[] SnipeObject(Vector3 screenpos)
    {
        if (GUIManager.Active == true)
        {
            return null;
        }

        Ray ray = staticMainCamera.ScreenPointToRay(screenpos);
        RaycastHit[] hits = Physics.RaycastAll(ray, 1000);
        if (hits != null && hits.Length > 1)
        {
            List<RaycastHit> newSortedList = new List<RaycastHit>(hits);
            //Closest first
            newSortedList.Sort((x, y) => ((int)((x.distance - y.distance) * 100)));
            hits = newSortedList.ToArray();
        }

        return hits;
    }

    /// <summary>
    /// Takes a horizontal screen position, turns it into a yaw from the camera clamped to
    /// rotationLimit, steps forwardDistance along that yaw and drops a ray from 250 above onto the
    /// terrain layer. It returns a single hit or null.
    /// </summary>
    public static RaycastHit [] SnipeAboveAndDown(float screenPosX, float forwardDistance, Vector2 rotationLimit)
    {
        if (GUIManager.Active == true)
        {
            return null;
        }

        Ray ray = staticMainCamera.ScreenPointToRay(new Vector3(screenPosX,0,0));
        Quaternion fireRotation = Quaternion.LookRotation(ray.direction);
        float angleDiff = Globals.RotationDifferenceSignedX(SniperScope.staticMainCamera.transform.rotation, fireRotation);
        bool hitLimit = false;
        angleDiff = SniperMouse.ClampAngle(angleDiff, rotationLimit.x, rotationLimit.y, out hitLimit);

        Quaternion yRotate = Quaternion.AngleAxis(angleDiff, Vector3.up);
        Vector3 newDir = yRotate * SniperScope.staticMainCamera.transform.forward;

        ray.direction = newDir;
        Vector3 fwPos = (ray.direction * forwardDistance);
        
        // The downward ray starts 250 above the forward point so that raised terrain is still
        // found below it.
        Ray terrainRay = new Ray(staticMainCamera.gameObject.transform.position + fwPos + new Vector3(0, 250, 0), -Vector3.up);
        RaycastHit rh;
        if (Physics.Raycast(terrainRay, out rh, 10000, 1 << Globals.TerrainLayer) == true)
        {
            RaycastHit[] rhs = new RaycastHit[1];
            rhs[0] = rh;
            return rhs;
        }

        return null;
    }
}
