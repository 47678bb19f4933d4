/*
 * Drives the handgun's visuals from the AWeaponTrigger callbacks: idle, fire, reload and aim
 * animations, an aim toggle from a button, the right mouse button or the scroll wheel, a part that
 * steps by a fixed rotation per shot, a trigger model that pulls while fire is held, and per-shot
 * kick curves with delayed effects. WeaponFired plays the fire clip, starts the curves and
 * countdowns through ActivateFireTranslation and sets actionPerformed so the next Update blends
 * back to idle. LateUpdate advances the curves after Update each frame. isReloading, true between
 * WeaponReloadStarted and WeaponReloadEnded, blocks aim toggles, Update and WeaponActive.
 */
using System;
using UnityEngine;
using static SniperWeapon;
using Assets.Scripts.System.Common;

public class JEWeaponHandgunTriggers : AWeaponTrigger
{

    /// <summary>
    /// One effect per zoom level, spawned once after its delay when a shot is fired.
    /// </summary>
    [Serializable]
    public class BulletFiredEffect
    {

        public GameObject effect;

        public float delay;
    }

    /// <summary>
    /// Effect with an optional sound and object, both released after delay; the hidden fields hold
    /// the per-shot countdown that ActivateFireTranslation resets.
    /// </summary>
    [Serializable]
    public class Effects
    {

        public JESoundClip sound;

        public GameObject effect;

        public float delay;

        [HideInInspector]
        public float effectTime;

        [HideInInspector]
        public float effectFactor = 1f;

        [HideInInspector]
        public bool effectComplete = true;
    }

    /// <summary>
    /// Distance over time, where one point equals one meter
    /// </summary>
    public AnimationCurve fireTranslationDistance = new AnimationCurve();

    /// <summary>
    /// Playback speed for fireTranslationDistance, set per shot by ActivateFireTranslation.
    /// </summary>
    private float fireTranslationFactor = 1f;

    private bool fireTranslationComplete = true;

    /// <summary>
    /// Angle in degrees about fireRotationAxis; like the distance curve it is played from its last
    /// key time back to zero.
    /// </summary>
    public AnimationCurve fireRotationOverTime = new AnimationCurve();

    private float fireRotationFactor = 1f;

    private bool fireRotationComplete = true;

    public AnimationClip idle;

    public float idleClipBlendTime = 0.5f;

    public AnimationClip idleAim;

    public AnimationClip fire;

    public AnimationClip fireAim;

    public AnimationClip reload;

    public AnimationClip reloadEnded;

    public AnimationClip reloadAim;

    public AnimationClip reloadAimEnded;

    public OnTriggerInteraction aimWeaponUp;

    public OnTriggerInteraction aimWeaponDown;

    public ButtonClicked aimUpDown;

    public AnimationClip animationAimUp;

    public AnimationClip animationAimDown;

    public float blendInAim = 0.1f;

    public float blendInReload = 0.5f;

    public float blendOutReload = 0.5f;

    public bool stateAim = false;

    /// <summary>
    /// When true the trigger model turns toward triggeredRotation at triggerSpeed, otherwise back
    /// to its starting rotation at triggerReleaseSpeed.
    /// </summary>
    private bool animateToLoaded = false;

    /// <summary>
    /// Set by WeaponFired and consumed by the next Update, which blends to idle or idleAim.
    /// </summary>
    private bool actionPerformed = false;

    public GameObject rotationObject;

    /// <summary>
    /// Accumulates rotationPerBulletFired once per shot; rotationObject eases toward it in Update.
    /// </summary>
    private Quaternion targetRotation;

    /// <summary>
    /// Shots counted; rotationObject only starts easing after the first shot.
    /// </summary>
    private int bulletRotations;

    public Vector3 rotationPerBulletFired;

    public GameObject trigger;

    public Vector3 triggerRotation;

    public float rotationSpeed = 300f;

    public float triggerSpeed = 100f;

    public float triggerReleaseSpeed = 200f;

    public GameObject fireTranslationPart;

    public Vector3 fireTranslationDirection;

    private Vector3 originalPos;

    public GameObject fireRotationPart;

    public Vector3 fireRotationAxis;

    private Quaternion originalRotation;

    private float fireEffectFactor = 1f;

    private bool fireEffectComplete = true;

    private float fireTranslationTime;

    private float fireRotationTime;

    private float fireEffectTime;

    public BulletFiredEffect[] bulletZoomFiredEffects;

    public Effects[] commonFireEffects;

    public BulletFiredEffect bulletFiredEffect
    {
        get
        {
			// Null when no per-zoom effects are configured; every caller checks for it.
			if((bulletZoomFiredEffects == null) || (bulletZoomFiredEffects.Length <= 0))
			{
				return null;
			}
            // Zoom level clamped into the array: zoom 3 with two entries uses entry 1, and a
            // negative level uses entry 0.
            int index = Mathf.Clamp(owner.currentZoomLevel, 0, bulletZoomFiredEffects.Length - 1);
            return bulletZoomFiredEffects[index];
        }
    }

    private Quaternion triggeredRotation;

    private Quaternion startTriggerRotation;

    private void Start()
    {
        // Syncs the owner's aim flag with the starting state set on this component.
        this.owner.aimUp = this.stateAim;
        if (this.fireTranslationPart != null)
        {
            this.originalPos = this.fireTranslationPart.transform.localPosition;
        }
        if (this.fireRotationPart != null)
        {
            this.originalRotation = this.fireRotationPart.transform.localRotation;
        }
        if (this.aimUpDown != null)
        {
            this.aimUpDown.OnFullButtonClick += new ButtonClicked.NotificationStatus(this.NotificationStatus);
        }
        if (this.rotationObject != null)
        {
            this.targetRotation = this.rotationObject.transform.localRotation;
        }
        if (this.trigger != null)
        {
            // Start and pressed rotations both begin at the rest pose, so the trigger stays still
            // until FireButtonPressed sets a target.
            startTriggerRotation = triggeredRotation = this.trigger.transform.localRotation;
        }
    }

    private void NotificationStatus(ButtonClicked sender, bool Clicked)
    {
        // No aim toggle during a reload, nor while either aim interaction is still running when
        // both are assigned.
        if (this.isReloading)
        {
            return;
        }
        if ((this.aimWeaponUp != null) && (this.aimWeaponDown != null))
        {
            if (this.aimWeaponUp.IsRunning || this.aimWeaponDown.IsRunning)
            {
                return;
            }
        }
        if (this.stateAim == false)
        {
            this.owner.enableTouchZoom = true;
            this.owner.ForceZoomLevel(1);
            // Seeding 0.02 keeps the scroll check in Update positive while aimed; at 0 that check
            // would lower the aim again on the next frame.
            this.localZoomValue = 0.02f;
            if (this.animationAimUp != null)
            {
                base.GetComponent<Animation>().CrossFade(this.animationAimUp.name, this.blendInAim);
            }
            this.stateAim = true;
            this.owner.guiInteraction.crosshairActive = false;
            this.aimWeaponUp.Trigger();
            if (this.idleAim != null)
            {
                // Queued so idleAim starts after the aim-up clip ends.
                base.GetComponent<Animation>().CrossFadeQueued(this.idleAim.name, this.idleClipBlendTime);
            }
        }
        else
        {
            this.owner.enableTouchZoom = false;
            this.owner.ForceZoomLevel(0);
            // Lowering the aim resets both the owner's zoom and the accumulated scroll value to
            // zero.
            this.localZoomValue = 0f;
            if (this.animationAimDown != null)
            {
                base.GetComponent<Animation>().CrossFade(this.animationAimDown.name, this.blendInAim);
            }
            this.stateAim = false;
            this.owner.guiInteraction.crosshairActive = true;
            this.aimWeaponDown.Trigger();
            if (this.idle != null)
            {
                base.GetComponent<Animation>().CrossFadeQueued(this.idle.name, this.idleClipBlendTime);
            }
        }
    }

    private float localZoomValue;

    private void Update()
    {
        if (this.isReloading)
        {
            return;
        }
        // Mouse input only, and only while the aim button's parent is visible.
        if (SniperMouse.useTouch == false)
        {
            if ((this.aimUpDown != null) && (this.aimUpDown.gameObject.transform.parent.gameObject.activeInHierarchy == true))
            {
                if (Input.GetMouseButtonUp(1) == true)
                {
                    this.NotificationStatus(null, true);
                }
                // Scroll input builds on localZoomValue: aimed at 0.02, a scroll of -0.1 gives
                // -0.08 and lowers the aim; lowered at 0, a scroll of 0.1 exceeds 0.001 and raises
                // it.
                float zoomInput = localZoomValue + Input.GetAxis("Mouse ScrollWheel");
                if ((zoomInput <= 0f) && (this.stateAim == true))
                {
                    NotificationStatus(null, true);
                }
                else if ((zoomInput > 0.001f) && (this.stateAim == false))
                {
                    NotificationStatus(null, true);
                }
                // Feeds the wheel into the touch zoom joystick so the zoom level follows the
                // scroll.
                if ((owner.touchZoomJoystick != null) && (owner.touchZoomJoystick.gameObject.activeSelf == true))
                {
                    owner.touchZoomJoystick.deltaMove = new Vector2(0f, Input.GetAxis("Mouse ScrollWheel"));
                }
                // At maximum zoom further scroll-up is not accumulated, so scrolling back down
                // starts lowering the value at once.
                if (this.owner.MaxZoomReached() == false)
                {
                    localZoomValue = zoomInput;
                }
                // Kept non-negative, so repeated scroll-down while lowered does not build up a
                // debt.
                localZoomValue = Mathf.Max(localZoomValue, 0.0f);
            }
        }
        this.owner.aimUp = this.stateAim;
        // One-shot: the flag from WeaponFired blends back to the idle clip for the current aim
        // state.
        if (this.actionPerformed)
        {
            this.actionPerformed = false;
            if (this.stateAim == false)
            {
                if (this.idle != null)
                {
                    base.GetComponent<Animation>().CrossFade(this.idle.name, this.idleClipBlendTime);
                }
            }
            else if (this.idleAim != null)
            {
                base.GetComponent<Animation>().CrossFade(this.idleAim.name, this.idleClipBlendTime);
            }
        }
        if ((this.bulletRotations > 0) && (this.rotationObject != null))
        {
            // Turns at most rotationSpeed degrees per second toward the accumulated target.
            this.rotationObject.transform.localRotation = Quaternion.RotateTowards(this.rotationObject.transform.localRotation, this.targetRotation, Time.deltaTime * this.rotationSpeed);
        }
        if (this.trigger != null)
        {
            if (this.animateToLoaded == true)
            {
                this.trigger.transform.localRotation = Quaternion.RotateTowards(this.trigger.transform.localRotation, this.triggeredRotation, Time.deltaTime * this.triggerSpeed);
            }
            else
            {
                this.trigger.transform.localRotation = Quaternion.RotateTowards(this.trigger.transform.localRotation, this.startTriggerRotation, Time.deltaTime * this.triggerReleaseSpeed);
            }
        }
    }

    private void LateUpdate()
    {
        // Kick offsets are written after Update each frame.
        this.UpdateFireTranslation();
    }

    public override void WeaponActive()
    {
        if (this.isReloading)
        {
            return;
        }
        if (this.aimUpDown != null)
        {
            this.aimUpDown.gameObject.transform.parent.gameObject.SetActive(true);
        }
        if (this.stateAim == true)
        {
            if (this.idleAim != null)
            {
                base.GetComponent<Animation>().CrossFade(this.idleAim.name, this.idleClipBlendTime);
            }
            this.aimWeaponUp.Trigger();
        }
        else
        {
            if (this.idle != null)
            {
                base.GetComponent<Animation>().CrossFade(this.idle.name, this.idleClipBlendTime);
            }
            this.aimWeaponDown.Trigger();
        }
    }

    public override void WeaponInActive()
    {
        if (this.aimUpDown != null)
        {
            this.aimUpDown.gameObject.transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each curve starts at its last key time T and runs down to zero at speed T /
    /// max(min(fireRate, T), 0.01): with T 0.3 and fireRate 0.15 the speed is 2, finishing in 0.15
    /// s; with fireRate at least T it plays in real time. Effect delays are scaled the same way.
    /// </summary>
    public void ActivateFireTranslation(float fireRate)
    {
        if (this.fireTranslationDistance.length > 0)
        {
            this.fireTranslationComplete = false;
            this.fireTranslationTime = this.fireTranslationDistance.LastKeyFrameTime();
            this.fireTranslationFactor = this.fireTranslationTime / Mathf.Max(Mathf.Min(fireRate, this.fireTranslationTime), 0.01f);
        }
        if (this.fireRotationOverTime.length > 0)
        {
            this.fireRotationComplete = false;
            this.fireRotationTime = this.fireRotationOverTime.LastKeyFrameTime();
            this.fireRotationFactor = this.fireRotationTime / Mathf.Max(Mathf.Min(fireRate, this.fireRotationTime), 0.01f);
        }
        if (this.bulletFiredEffect != null)
        {
            this.fireEffectComplete = false;
            this.fireEffectTime = this.bulletFiredEffect.delay;
            this.fireEffectFactor = this.fireEffectTime / Mathf.Max(Mathf.Min(fireRate, this.fireEffectTime), 0.01f);
        }
        // Each common effect's countdown restarts from its delay, so a new shot re-arms effects
        // that have not yet fired.
        foreach (var effect in this.commonFireEffects)
        {
            if (effect != null)
            {
                effect.effectComplete = false;
                effect.effectTime = effect.delay;
                effect.effectFactor = effect.effectTime / Mathf.Max(Mathf.Min(fireRate, effect.effectTime), 0.01f);
            }
        }
    }

    public void UpdateFireTranslation()
    {
        if ((this.fireTranslationPart != null) && (this.fireTranslationComplete == false))
        {
            // Once time drops below zero the part is posed one last time at the curve's value for
            // time zero and then marked complete.
            if (this.fireTranslationTime < 0f)
            {
                this.fireTranslationComplete = true;
            }
            // Offset along fireTranslationDirection, with the curve value in meters.
            this.fireTranslationPart.transform.localPosition = this.originalPos + this.fireTranslationDirection * this.fireTranslationDistance.Evaluate(Mathf.Max(this.fireTranslationTime, 0f));
            this.fireTranslationTime -= this.fireTranslationFactor * Time.deltaTime;
        }
        if ((this.fireRotationPart != null) && (this.fireRotationComplete == false))
        {
            if (this.fireRotationTime < 0f)
            {
                this.fireRotationComplete = true;
            }
            this.fireRotationPart.transform.localRotation = this.originalRotation * Quaternion.Euler(this.fireRotationAxis * this.fireRotationOverTime.Evaluate(Mathf.Max(this.fireRotationTime, 0f)));
            this.fireRotationTime -= this.fireRotationFactor * Time.deltaTime;
        }
        if ((this.fireEffectComplete == false) && (this.bulletFiredEffect != null))
        {
            // When the countdown reaches zero the effect is spawned once and given the template's
            // position and rotation.
            if (this.fireEffectTime <= 0f)
            {
                this.fireEffectComplete = true;
                var newEffect = JERecyclePool.Create(this.bulletFiredEffect.effect, this.bulletFiredEffect.effect.transform.position, Quaternion.identity, -1f);
                newEffect.transform.position = this.bulletFiredEffect.effect.transform.position;
                newEffect.transform.rotation = this.bulletFiredEffect.effect.transform.rotation;
            }
            this.fireEffectTime -= this.fireEffectFactor * Time.deltaTime;
        }
        foreach (var effect in this.commonFireEffects)
        {
            if ((effect == null) || (effect.effectComplete == true))
            {
                continue;
            }
            // Same countdown as the per-zoom effect, also playing the sound when one is set.
            if (effect.effectTime <= 0f)
            {
                effect.effectComplete = true;
                if (effect.effect != null)
                {
                    var newEffect = JERecyclePool.Create(effect.effect, effect.effect.transform.position, Quaternion.identity, -1f);
                    newEffect.transform.position = effect.effect.transform.position;
                    newEffect.transform.rotation = effect.effect.transform.rotation;
                }
                if (effect.sound != null)
                {
                    effect.sound.PlayClip();
                }
            }
            effect.effectTime -= effect.effectFactor * Time.deltaTime;
        }
    }

    public override void WeaponFired()
    {
        if (this.stateAim == false)
        {
            if (this.fire != null)
            {
                // A zero-length crossfade cuts straight to the fire clip.
                base.GetComponent<Animation>().CrossFade(this.fire.name, 0f);
            }
        }
        else if (this.fireAim != null)
        {
            base.GetComponent<Animation>().CrossFade(this.fireAim.name, 0f);
        }
        // The owner's firePauseTime is the fire rate the kick curves and delays must fit into.
        this.ActivateFireTranslation(this.owner.weapon.firePauseTime);
        this.actionPerformed = true;
        // Firing releases the trigger model back toward its rest rotation.
        this.animateToLoaded = false;
        if (this.rotationObject != null)
        {
            // Each shot adds one step to the target, so after two shots rotationObject aims at
            // twice rotationPerBulletFired.
            this.targetRotation = targetRotation * Quaternion.Euler(this.rotationPerBulletFired.x, this.rotationPerBulletFired.y, this.rotationPerBulletFired.z);
            this.bulletRotations++;
        }
    }

    private bool isReloading;

    /// <summary>
    /// Ends the reload: shows the aim button again, moves the trigger model toward
    /// triggeredRotation, plays the end clip with all others stopped and queues the idle clip for
    /// the current aim state.
    /// </summary>
    public override void WeaponReloadEnded()
    {
        this.isReloading = false;
        if (this.aimUpDown != null)
        {
            this.aimUpDown.gameObject.transform.parent.gameObject.SetActive(true);
        }
        this.animateToLoaded = true;
        if (this.stateAim == false)
        {
            this.aimWeaponDown.Trigger();
            if (this.reloadEnded != null)
            {
                this.reloadEnded.wrapMode = WrapMode.Once;
                base.GetComponent<Animation>().Play(this.reloadEnded.name, PlayMode.StopAll);
            }
            if (this.idle != null)
            {
                base.GetComponent<Animation>().CrossFadeQueued(this.idle.name, this.idleClipBlendTime);
            }
        }
        else
        {
            this.aimWeaponUp.Trigger();
            if (this.reloadAimEnded != null)
            {
                this.reloadAimEnded.wrapMode = WrapMode.Once;
                base.GetComponent<Animation>().Play(this.reloadAimEnded.name, PlayMode.StopAll);
            }
            if (this.idleAim != null)
            {
                base.GetComponent<Animation>().CrossFadeQueued(this.idleAim.name, this.idleClipBlendTime);
            }
        }
    }

    /// <summary>
    /// Starts the reload: hides the aim button and blends to the reload clip; when aimed it fires
    /// aimWeaponDown but leaves stateAim true, so WeaponReloadEnded later fires aimWeaponUp.
    /// </summary>
    public override void WeaponReloadStarted()
    {
        this.isReloading = true;
        if (this.aimUpDown != null)
        {
            this.aimUpDown.gameObject.transform.parent.gameObject.SetActive(false);
        }
        this.actionPerformed = false;
        if (this.stateAim == false)
        {
            if (this.reload != null)
            {
                this.reload.wrapMode = WrapMode.Once;
                base.GetComponent<Animation>().CrossFade(this.reload.name, this.blendInReload);
            }
        }
        else
        {
            this.aimWeaponDown.Trigger();
            if (this.reloadAim != null)
            {
                this.reloadAim.wrapMode = WrapMode.Once;
                base.GetComponent<Animation>().CrossFade(this.reloadAim.name, this.blendInReload);
            }
        }
        this.animateToLoaded = false;
    }

    public override void FireButtonPressed()
    {
        this.animateToLoaded = true;
        // triggerRotation is applied as the absolute local rotation of the trigger model, not as
        // an offset from its start.
        this.triggeredRotation = Quaternion.Euler(this.triggerRotation);
    }

    public override void FireButtonReleased()
    {
        // The trigger model returns toward its starting rotation at triggerReleaseSpeed.
        this.animateToLoaded = false;
    }
}
