/*
 * Drives melee animations from the AWeaponTrigger callbacks: holding fire plays the charging clip,
 * releasing before the weapon fires plays the release clip and then idle, firing plays the fire
 * clip and applies recoil through SniperMouse.Recoil, and reload end plays the ready clip. Update
 * runs the flag state machine.
 */
using UnityEngine;
using static SniperWeapon;

public class JEWeaponMeleeTriggers : AWeaponTrigger
{

    public class MeleeAttackGroup
    {
    }

    public AnimationClip weaponReady;

    public AnimationClip weaponCharging;

    public AnimationClip weaponChargingIdle;

    public AnimationClip weaponReleaseCharging;

    public AnimationClip idle;

    public float idleClipBlendTime = 0.5f;

    public AnimationClip fire;

    public Vector2 addVelocityVector = new Vector2(-10f, -5f);

    private bool actionPerformed = false;

    private void Start()
    {
    }

    private bool weaponFired = false;

    private bool fireButtonPressed = false;

    private bool fireButtonWasPressed = false;

    private void Update()
    {
        // Release without firing: press sets fireButtonPressed, release sets fireButtonWasPressed,
        // this frame plays the release clip and sets actionPerformed, and the next frame blends to
        // idle and clears it.
        if (this.actionPerformed || ((this.weaponFired == false) && (this.fireButtonPressed == false) && (this.fireButtonWasPressed == true)))
        {
            if (this.fireButtonWasPressed == true)
            {
                base.GetComponent<Animation>().CrossFade(this.weaponReleaseCharging.name, 0f);
                this.fireButtonWasPressed = false;
                this.actionPerformed = true;
            }
            else
            {
                this.actionPerformed = false;
                if (this.idle != null)
                {
                    base.GetComponent<Animation>().CrossFade(this.idle.name, this.idleClipBlendTime);
                }
            }
        }
    }

    public override void WeaponFired()
    {
        if (this.fire != null)
        {
            base.GetComponent<Animation>().CrossFade(this.fire.name, 0f);
        }
        // The vector's y goes first and x second.
        SniperMouse.Recoil(this.addVelocityVector.y, this.addVelocityVector.x);
        this.weaponFired = true;
    }

    public override void WeaponReloadEnded()
    {
        if (this.weaponReady != null)
        {
            // The flags reset only when a weaponReady clip is assigned.
            this.weaponFired = false;
            this.fireButtonWasPressed = false;
            this.actionPerformed = true;
            base.GetComponent<Animation>().CrossFade(this.weaponReady.name, 0f);
        }
    }

    public override void WeaponReloadStarted()
    {
        this.actionPerformed = false;
    }

    public override void FireButtonPressed()
    {
        // Repeated presses while held do not restart the charging clip.
        if (this.fireButtonPressed == false)
        {
            this.fireButtonWasPressed = false;
            this.fireButtonPressed = true;
            base.GetComponent<Animation>().CrossFade(this.weaponCharging.name, 0f);
        }
    }

    public override void FireButtonReleased()
    {
        // A release counts only when the button was being held.
        if (this.fireButtonPressed == true)
        {
            this.fireButtonWasPressed = true;
        }
        this.fireButtonPressed = false;
    }

    public override void WeaponActive()
    {
    }

    public override void WeaponInActive()
    {
    }
}
