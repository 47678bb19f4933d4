/*
 * Handles the HUD's three weapon slots. It binds each slot's button, maps the first two positions
 * to keyboard keys and toggles which weapon is selected. The static arrays weaponSlotsUsed and
 * weaponButtonSelection are shared across instances. Every click goes through ClickStatus: a new
 * button selects its weapon through UpdateWeaponWithSkills and resets the other positions, and
 * clicking the selected button again deselects it. Update advances reloads, reapplies key
 * bindings, selects position 0 once, and fires the fire-button triggers when the aim state
 * changes.
 */
using Assets.Scripts.Component.Interaction.Triggers;
using Assets.Scripts.GUI;
using Assets.Scripts.System.HUD;
using System.Collections.Generic;
using Assets.Scripts.GamePlaySystem;
using Assets.Scripts.GUI.Credits;
using Assets.Scripts.System.Common;
using Assets.Scripts.System.GlobalSystem;
using UnityEngine;


public class SniperWeaponSwitcher : MonoBehaviour
{
    /// <summary>
    /// Buttons are stored by each slot's weaponSlot value, not by the slot's position in
    /// weaponSlotsUsed.
    /// </summary>
    [HideInInspector]
    public static ButtonClicked[] weaponButtonSelection = new ButtonClicked[3];
    /// <summary>
    /// Slots by position. Entries may be null, and most loops skip them.
    /// </summary>
    public static JEHUDWeaponSlot[] weaponSlotsUsed = new JEHUDWeaponSlot[3];
    private static SniperWeaponSwitcher weaponSwitcher = null;
    public OnTriggerInteraction fireButtonVisible;
    public OnTriggerInteraction fireButtonHidden;


    /// <summary>
    /// Keys for positions 0 and 1 only. Start and Update index it when i &lt; 2, so it needs at
    /// least two entries.
    /// </summary>
    public List<KeyCode> keys = new List<KeyCode> { KeyCode.A, KeyCode.S };
    /// <summary>
    /// Index of the selected button, or -1 for none. ClickStatus compares against it to tell
    /// selecting from deselecting.
    /// </summary>
    int selectedItem = -1;
    /// <summary>
    /// Last aim state Update acted on. When it differs from SniperScope.instance.enableAim, the
    /// matching trigger fires once.
    /// </summary>
    public bool aimButtonDefaultState = true;
    /// <summary>
    /// Stays false until UpdateWeaponWithSkills finishes. Until then, Update keeps clicking
    /// position 0.
    /// </summary>
    bool firstEnabled = false;

    public static void WeaponFactorsUpdate()
    {
    }

    void Awake()
    {
        // Static arrays outlive instances, so stale buttons are dropped here before Start rebinds
        // them.
        weaponButtonSelection[0] = null;
        weaponButtonSelection[1] = null;
        weaponButtonSelection[2] = null;
        weaponSwitcher = this;
    }

    void Start()
    {
        for (int i = 0; i < weaponSlotsUsed.Length; i++)
        {
            JEHUDWeaponSlot slot = weaponSlotsUsed[i];
            if (slot == null || slot.autoBoundWeapon == GlobalStatistics.JEWeapon.Weapons.None)
                continue;

            slot.WeaponSlotBind();
            if (slot.autoBoundWeaponObject != null)
            {
                slot.autoBoundWeaponObject.buttonClicked.OnFullButtonClick += ClickStatus;
                // The button goes in at slot.weaponSlot, but the key is picked by loop position i.
                // For example, the slot at position 0 gets KeyCode.A whatever its weaponSlot is.
                weaponButtonSelection[slot.weaponSlot] = slot.autoBoundWeaponObject.buttonClicked;
                if (i < 2)
                {
                    // only bind the first 2 buttons
                    weaponButtonSelection[slot.weaponSlot].clickTrigger = keys[i];
                }
            }
        }
    }

    void AutoReloadWeapons()
    {
        if (weaponButtonSelection == null)
            return;

        // A slot that has no bound weapon is skipped.
        for (int i = 0; i < weaponButtonSelection.Length; i++)
        {
            SniperWeapon weapon;
            // The loop runs over weaponButtonSelection's length but indexes weaponSlotsUsed. Both
            // arrays hold three entries.
            if (weaponSlotsUsed[i] == null || !GlobalStatistics.guiBinderWeapons.TryGetValue(weaponSlotsUsed[i].autoBoundWeapon, out weapon))
                continue;

            if (weapon.guiInteraction.IsReloading)
            {
                // Passes this frame's elapsed time, so reloading advances only while the GUI
                // reports a reload.
                weapon.weapon.ReloadBullets(Time.deltaTime);
            }
        }
    }
    void Update()
    {
        // While the pause flag is set, nothing runs, including reloads and the first
        // auto-selection.
        if (JEEnginePause.SystemPaused)
            return;

        // update if needed
        AutoReloadWeapons();

        // perform shortcuts
        if (!SniperScope.instance.useTouch)
        {
            for (int i = 0; i < weaponSlotsUsed.Length; i++)
            {
                JEHUDWeaponSlot slot = weaponSlotsUsed[i];
                if (slot == null || slot.autoBoundWeapon == GlobalStatistics.JEWeapon.Weapons.None || slot.autoBoundWeaponObject == null || SniperScope.instance.useTouch)
                    continue;

                if (i < 2)
                {
                    weaponButtonSelection[slot.weaponSlot].clickTrigger = keys[i];
                }
            }
        }

		// set automatically the first selected button, when the first slot has one
		if (!firstEnabled && weaponButtonSelection[0] != null) {
		    // selectedItem starts at -1, so ClickStatus treats this as a new selection.
		    ClickStatus(weaponButtonSelection[0], true);
		}
		
        // Acts only on a change: aim turning off fires the hidden trigger, aim turning on fires
        // the visible one.
        if (aimButtonDefaultState != SniperScope.instance.enableAim)
        {
            if (!SniperScope.instance.enableAim)
            {
                fireButtonHidden.Trigger();
            }
            else
            {
                fireButtonVisible.Trigger();
            }

            aimButtonDefaultState = SniperScope.instance.enableAim;
        }
    }

    /// <summary>
    /// Activates the weapon at position i and makes it SniperScope's current weapon. If the slot's
    /// weapon is not in guiBinderWeapons, only selectedItem changes.
    /// </summary>
    public void UpdateWeaponWithSkills(int i)
    {
        selectedItem = i;
        int ammoLevel = SniperScope.instance.ammoLevel;

        SniperWeapon myWeapon;
        // weaponSlotsUsed[i] must be non-null here.
        if (!GlobalStatistics.guiBinderWeapons.TryGetValue(weaponSlotsUsed[i].autoBoundWeapon, out myWeapon))
            return;

        myWeapon.guiInteraction.enabled = true;
        // During a reload, the fire button and weapon visuals stay off.
        if (!myWeapon.guiInteraction.IsReloading)
            SniperScope.instance.guiFireButton.CanFire(true);
        myWeapon.guiInteraction.ShowVisuals();
        SniperScope.instance.CurrentWeapon = myWeapon;
        myWeapon.zoomCamera.SetActive(true);

        if (!myWeapon.guiInteraction.IsReloading)
            myWeapon.ShowVisuals();
        myWeapon.WeaponActive();

        // This is myWeapon's weapon, since CurrentWeapon was just set.
        Weapon currentWeapon = SniperScope.instance.CurrentWeapon.weapon;
        // Example: maxBulletsInMag 5, ammoLevel 2 and internalMaxBullets 5 give 7 / 5 = 1.4. The
        // float cast avoids integer division, which would give 1. Otherwise ammoModifier keeps its
        // previous value.
        if (currentWeapon.internalMaxBullets < currentWeapon.maxBulletsInMag + ammoLevel)
        {
            currentWeapon.ammoModifier = (currentWeapon.maxBulletsInMag + ammoLevel) / (float)currentWeapon.maxBulletsInMag;
        }

        UpdateWeaponFactors(currentWeapon);
        firstEnabled = true;
    }

    /// <summary>
    /// Copies SniperScope's current recovery, reload-speed and damage factors onto the weapon. A
    /// null weapon is ignored.
    /// </summary>
    public static void UpdateWeaponFactors(Weapon activeWeapon)
    {
        if (activeWeapon == null)
            return;

        activeWeapon.WeaponRecoveryFactor = SniperScope.instance.WeaponRecoveryFactor;
        activeWeapon.ReloadSpeedFactor = SniperScope.instance.ReloadSpeedFactor;
        activeWeapon.DamageFactor = SniperScope.instance.DamageFactor;
    }

    /// <summary>
    /// Walks all three button positions, selecting or deselecting the one that matches sender and
    /// resetting the others. Clicked is not read.
    /// </summary>
    public void ClickStatus(ButtonClicked sender, bool Clicked)
    {
        for (int i = 0; i < weaponButtonSelection.Length; i++)
        {
            if (weaponButtonSelection[i] == null)
                continue;

            if (weaponButtonSelection[i] == sender)
            {
                // A button other than the selected one selects its weapon. Clicking the selected
                // one again falls to the else branch and deselects it.
                if (selectedItem != i)
                {
                    selectedItem = i;
                    UpdateWeaponWithSkills(i);
                    fireButtonVisible.Trigger();

                    weaponSlotsUsed[i].autoBoundWeaponObject.Active.Trigger();
                    // On a selection made while aim is off and has never been enabled, aim is
                    // requested through enableAimClick.
                    if (!SniperScope.instance.enableAim && !SniperScope.instance.hasBeenEnabled)
                    {
                        SniperScope.instance.enableAimClick = true;
                    }
                }
                else
                {
                    SniperWeapon myWeapon;
                    // If the weapon is not registered, the method returns and the remaining
                    // positions are not reset.
                    if (!GlobalStatistics.guiBinderWeapons.TryGetValue(weaponSlotsUsed[i].autoBoundWeapon, out myWeapon))
                        return;

                    weaponSlotsUsed[i].autoBoundWeaponObject.DeActivate.Trigger();
                    myWeapon.guiInteraction.HideVisuals();
                    myWeapon.HideVisuals();
                    myWeapon.WeaponInActive();

                    weaponButtonSelection[i].isClicked = false;
                    selectedItem = -1;
                    fireButtonHidden.Trigger();

                    // If position 2 holds a registered weapon, sender becomes the last button. The
                    // loop goes on with that sender, so deselecting position 0 selects position 2
                    // when i reaches it.
                    if (weaponSlotsUsed[2] != null && weaponSlotsUsed[2].autoBoundWeaponObject != null
                        && weaponSlotsUsed[2].autoBoundWeapon != GlobalStatistics.JEWeapon.Weapons.None
                        && GlobalStatistics.guiBinderWeapons.TryGetValue(weaponSlotsUsed[2].autoBoundWeapon, out myWeapon)
                        && myWeapon != null)
                    {
                        sender = weaponButtonSelection[weaponButtonSelection.Length - 1];
                    }
                    else if (SniperScope.instance.enableAim)
                    {
                        SniperScope.instance.enableAimClick = true;
                    }

                }
            }
            else
            {
                // Every other non-null button position is reset.
                ResetStatus(i);
            }
        }
    }

    private void ResetStatus(int i)
    {
        // Returns early when the slot has no weapon or no weapon object. weaponSlotsUsed[i] itself
        // must be non-null.
        if (weaponSlotsUsed[i].autoBoundWeapon == GlobalStatistics.JEWeapon.Weapons.None || weaponSlotsUsed[i].autoBoundWeaponObject == null)
            return;

        SniperWeapon myWeapon;
        if (!GlobalStatistics.guiBinderWeapons.TryGetValue(weaponSlotsUsed[i].autoBoundWeapon, out myWeapon))
            return;

        weaponSlotsUsed[i].autoBoundWeaponObject.DeActivate.Trigger();
        // Clears the button's clicked flag, then hides the weapon and marks it inactive.
        weaponButtonSelection[i].isClicked = false;

        myWeapon.guiInteraction.HideVisuals();
        myWeapon.HideVisuals();

        myWeapon.WeaponInActive();
    }

}
