/*
 * Registers each assigner in a shared list per slot number and keeps the slot's assigned and
 * unassigned interactions in step with the weapon stored for that slot in JEGUISelectWeaponSlot.
 * Clicking assign stores this weapon in the slot, fires this assigner's assignment interaction and
 * fires the unassignment interaction on every other assigner in the same list; clicking unassign
 * stores None. Update polls the slot, so an assignment made elsewhere produces the same triggers
 * once per change. Initialize must run before the list is used: Awake calls it, and
 * AssignNotificationStatus repeats it in case it is called before Awake.
 */
using Assets.Scripts.System.Common;
using System.Collections.Generic;
using UnityEngine;

public class JEWeaponAssign : MonoBehaviour
{

    /// <summary>
    /// Slot this assigner writes to; its ToString is also the registry key, so assigners with equal
    /// numbers share one list.
    /// </summary>
    public int slotNbr;

    public GlobalStatistics.JEWeapon.Weapons weapon;

    public ButtonClicked assignButton;

    public OnTriggerInteraction onAssignment;

    public ButtonClicked unassignButton;

    public OnTriggerInteraction onUnAssignment;

    /// <summary>
    /// Keyed by the slot number as a string and static, so the lists persist across scene loads;
    /// an assigner leaves its list when it is destroyed.
    /// </summary>
    public static Dictionary<string, List<JEWeaponAssign>> weaponAssigners = new Dictionary<string, List<JEWeaponAssign>>();

    /// <summary>
    /// List in weaponAssigners that this instance joined; it stays null until Initialize runs, and
    /// that null check means repeated calls add the instance only once.
    /// </summary>
    private List<JEWeaponAssign> localAssignRef;

    private void Awake()
    {
        Initialize();
    }

    private void Initialize()
    {
        if (localAssignRef != null)
        {
            return;
        }
        List<JEWeaponAssign> list = null;
        if (!weaponAssigners.TryGetValue(this.slotNbr.ToString(), out list))
        {
            list = new List<JEWeaponAssign>();
            weaponAssigners.Add(this.slotNbr.ToString(), list);
        }
        list.Add(this);
        localAssignRef = list;
    }

    private void OnDestroy()
    {
        // Removes only this instance; an emptied list stays in the dictionary under its key.
        localAssignRef.Remove(this);
    }

    private void Start()
    {
        this.assignButton.OnFullButtonClick += new ButtonClicked.NotificationStatus(this.AssignNotificationStatus);
        this.unassignButton.OnFullButtonClick += new ButtonClicked.NotificationStatus(this.UnAssignNotificationStatus);
        // If the slot already holds this weapon when the scene starts, the assignment path runs so
        // the interactions show the current state.
        if (JEGUISelectWeaponSlot.GetWeaponSlot(this.slotNbr) == this.weapon)
        {
            AssignNotificationStatus(null, true);
        }
    }

    public void UnAssignNotificationStatus(ButtonClicked sender, bool Clicked)
    {
        JEGUISelectWeaponSlot.AssignWeaponOnSlot(global::GlobalStatistics.JEWeapon.Weapons.None, this.slotNbr);
        this.onUnAssignment.Trigger();
    }

    public void AssignNotificationStatus(ButtonClicked sender, bool Clicked)
    {
        Initialize();
        JEGUISelectWeaponSlot.AssignWeaponOnSlot(this.weapon, this.slotNbr);
        this.onAssignment.Trigger();
        // Every other assigner on the same slot gets its unassignment interaction, so only one
        // shows as assigned.
        foreach (JEWeaponAssign assign in localAssignRef)
        {
            if (assign != this)
            {
                assign.onUnAssignment.Trigger();
            }
        }
    }
    /// <summary>
    /// Set once Update has fired the triggers for the current match and cleared when the slot holds
    /// a different weapon, so the triggers fire once per change and not on every frame.
    /// </summary>
    bool triggered;

    private void Update()
    {
        if (!triggered && JEGUISelectWeaponSlot.GetWeaponSlot(this.slotNbr) == this.weapon)
        {
            this.onAssignment.Trigger();
            foreach (JEWeaponAssign assign in localAssignRef)
            {
                if (assign != this)
                {
                    assign.onUnAssignment.Trigger();
                }
            }
            triggered = true;
        }
        else if (JEGUISelectWeaponSlot.GetWeaponSlot(this.slotNbr) != this.weapon)
        {
            triggered = false;
        }
    }
}
