/*
 * Builds the HUD buttons for the items in GlobalStatistics.selectedItems and hands each one to the
 * throwing system or the scope system. Start empties the bound lists on
 * SniperItemThrower.currentThrower and SniperScope.instance, so each list is rebuilt from index 0
 * here. Update creates any missing button object from the item's autoBindPrefab under the matching
 * selectedPositions entry. It then appends the item and its GUI parts to the system that matches
 * its usage and wires the button to a key and to click handlers. Once every slot has an object, it
 * connects the thrower and turns itself off.
 */
using Assets.Scripts.UserInterface.Screens;
using UnityEngine;
using System.Collections.Generic;
using JERecyclePool = Assets.Scripts.System.Common.JERecyclePool;

public class JESelectedItemDisplayer : MonoBehaviour
{
    public List<GameObject> selectedPositions;
    /// <summary>
    /// Default keys for slots 0, 1 and 2; slot i answers to keys[i].
    /// </summary>
    public List<KeyCode> keys = new List<KeyCode>() { KeyCode.Z, KeyCode.X, KeyCode.C };

    /// <summary>
    /// Parallel to GlobalStatistics.selectedItems by index; a null entry or a missing index marks a
    /// slot with no object yet.
    /// </summary>
    private List<GameObject> itemsCreated = new List<GameObject>();

    private void Start()
    {
        Debug.Log("JESelectedItemDisplayer - started at " + gameObject.name);
        ////zero all values at the bound lists
        SniperItemThrower.currentThrower.itemsBound.Clear();
        SniperItemThrower.currentThrower.itemsToThrow.Clear();
        SniperItemThrower.currentThrower.itemNbrLabel.Clear();
        SniperItemThrower.currentThrower.itemButtonSelection.Clear();
        SniperItemThrower.currentThrower.guiItemBinder.Clear();

        ////zero all values at the bound lists
        SniperScope.instance.itemsBound.Clear();
        SniperScope.instance.bulletCodes.Clear();
        SniperScope.instance.itemNbrLabel.Clear();
        SniperScope.instance.itemButtonSelection.Clear();
        SniperScope.instance.guiItemBinder.Clear();
    }

    private void Update()
    {
        bool executed = false;
        //// items at first it will only trigger the setvisuals.
        for (int i = 0; i < GlobalStatistics.selectedItems.Length; i++)
        {
            if (GlobalStatistics.selectedItems[i] == null) continue;
            GlobalStatistics.JEItem selectedItem = GlobalStatistics.selectedItems[i];
            // Only creates when no object exists yet for this slot; itemsCreated is indexed by slot.
            if (itemsCreated.Count <= i || itemsCreated[i] == null)
            {
                // An item without a prefab is skipped here and checked again on every later frame.
                if (selectedItem.autoBindPrefab == null) continue;

                var rotation = Quaternion.Euler(Vector3.zero);
                var slotObject = JERecyclePool.Create(selectedItem.autoBindPrefab.gameObject, Vector3.zero, rotation);
                while (itemsCreated.Count <= i) itemsCreated.Add(null);
                itemsCreated[i] = slotObject;

                slotObject.transform.parent = selectedPositions[i].transform;
                slotObject.transform.localScale = Vector3.one;
                slotObject.transform.localPosition = Vector3.zero;
                slotObject.SetActive(true);

                //// get the gui items
                JEGUIItemBinder guiItemBinder = slotObject.GetComponent<JEGUIItemBinder>();
                //// read the values, this prevents nullreference exceptions
                selectedItem.SetupAllValues();
                //// fill up the right fields. tasty betty!
                if (selectedItem.usage == GlobalStatistics.JEItem.UsageForm.ThrowItem || selectedItem.usage == GlobalStatistics.JEItem.UsageForm.ThrowStraight)
                {
                    // These lists grow in creation order, so an index in them follows the order
                    // items were created, not the slot number; if slot 0 is a consumable and slot
                    // 1 a throwable, the throwable sits at index 0 here.
                    SniperItemThrower.currentThrower.itemsBound.Add(selectedItem);
                    SniperItemThrower.currentThrower.itemsToThrow.Add(selectedItem.throwItem);
                    SniperItemThrower.currentThrower.itemNbrLabel.Add(guiItemBinder.itemNbrLabel);
                    SniperItemThrower.currentThrower.itemButtonSelection.Add(guiItemBinder.itemButtonSelection);

                    guiItemBinder.itemButtonSelection.clickTrigger = keys[i];
                    guiItemBinder.itemButtonSelection.OnInternalClick = ThrowOnInternal; //// see next function
                    guiItemBinder.itemButtonSelection.OnFullButtonClick = ThrowOnFull; //// see next function

                    SniperItemThrower.currentThrower.guiItemBinder.Add(guiItemBinder);
                }
                else if (selectedItem.usage == GlobalStatistics.JEItem.UsageForm.None || selectedItem.usage == GlobalStatistics.JEItem.UsageForm.Consume)
                {
                    SniperScope.instance.itemsBound.Add(selectedItem);
                    SniperScope.instance.bulletCodes.Add(selectedItem.bulletCode);
                    SniperScope.instance.itemNbrLabel.Add(guiItemBinder.itemNbrLabel);
                    SniperScope.instance.itemButtonSelection.Add(guiItemBinder.itemButtonSelection);
                    SniperScope.instance.guiItemBinder.Add(guiItemBinder);

                    guiItemBinder.itemButtonSelection.clickTrigger = keys[i];
                    guiItemBinder.itemButtonSelection.OnInternalClick = ClickStatusOnInternal;
                    guiItemBinder.itemButtonSelection.OnFullButtonClick = ClickStatusOnFull;
                }

                // Chooses the stocked or empty look from itemsOnLevel; for example, a count of 0
                // fires onEmpty.
                if (selectedItem.itemsOnLevel > 0)
                {
                    guiItemBinder.onItems.Trigger();
                }
                else
                {
                    guiItemBinder.onEmpty.Trigger();
                }
                executed = true;
            }
        }
        if (executed)
        {
            // Runs after each frame that created at least one object, even before all slots are
            // filled.
            SniperItemThrower.currentThrower.ConnectSelected();
        }
        // The displayer disables itself only once every selected entry has an object. If any entry
        // is null or lacks a prefab, this never holds and Update keeps running.
        if (itemsCreated.Count == GlobalStatistics.selectedItems.Length && !itemsCreated.Contains(null))
        {
            SniperItemThrower.currentThrower.ConnectSelected();
            enabled = false;
        }
    }
    /// <summary>
    /// Exactly one of this pair forwards a throw click, chosen by SniperScope.instance.useTouch, so
    /// a single press is handled once.
    /// </summary>
    public void ThrowOnInternal(ButtonClicked sender, bool Clicked)
    {
        //if we use full buttonPress, do not handle clicking.
        if (SniperScope.instance.useTouch)
            SniperItemThrower.currentThrower.OnThrowItemClicked(sender, Clicked);
    }
    public void ThrowOnFull(ButtonClicked sender, bool Clicked)
    {
        //if we're using internal button (noTouch), do not handle clicking
        if (!SniperScope.instance.useTouch)
            SniperItemThrower.currentThrower.OnThrowItemClicked(sender, Clicked);
    }
    /// <summary>
    /// Scope items forward only internal clicks to SniperScope.ClickStatus, whatever useTouch is.
    /// </summary>
    public void ClickStatusOnInternal(ButtonClicked sender, bool Clicked)
    {
        SniperScope.instance.ClickStatus(sender, Clicked);
    }
    public void ClickStatusOnFull(ButtonClicked sender, bool Clicked)
    {
    }
}
