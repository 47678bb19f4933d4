using System.Collections.Generic;
using UnityEngine;
using JERecyclePool = Assets.Scripts.System.Common.JERecyclePool;

/// <summary>
/// Throws the selected items. The bound lists share one index per item (JESelectedItemDisplayer
/// fills them). A click on an item's button starts aiming it (the scope hides while aiming); its
/// release, or a second click, throws one at the point under the screen centre.
/// </summary>
public class SniperItemThrower : MonoBehaviour
{
    public static SniperItemThrower currentThrower;

    [HideInInspector]
    public List<GlobalStatistics.JEItem> itemsBound = new List<GlobalStatistics.JEItem>();
    [HideInInspector]
    public List<GameObject> itemsToThrow = new List<GameObject>();
    [HideInInspector]
    public List<UILabel> itemNbrLabel = new List<UILabel>();
    [HideInInspector]
    public List<ButtonClicked> itemButtonSelection = new List<ButtonClicked>();
    [HideInInspector]
    public List<JEGUIItemBinder> guiItemBinder = new List<JEGUIItemBinder>();

    // The aim point when nothing is hit this close; the throw starts this far from the sniper.
    public float throwDistance = 30f;
    public Vector3 throwOffset = new Vector3(0, 1, 0);
    const float StraightSpeed = 30f;

    private int selectedItem = -1;

    void Awake()
    {
        currentThrower = this;
    }

    void OnDestroy()
    {
        if (currentThrower == this)
            currentThrower = null;
    }

    /// <summary>
    /// Drops any aim and shows the count of each bound item.
    /// </summary>
    public void ConnectSelected()
    {
        Select(-1);
        for (int i = 0; i < itemNbrLabel.Count && i < itemsBound.Count; i++)
            itemNbrLabel[i].text = itemsBound[i].itemsOnLevel.ToString();
    }

    public void OnThrowItemClicked(ButtonClicked sender, bool Clicked)
    {
        int i = itemButtonSelection.IndexOf(sender);
        if (i < 0)
            return;
        if (Clicked && selectedItem != i)
        {
            // Nothing left to throw: no aiming.
            Select(itemsBound[i].itemsOnLevel > 0 ? i : -1);
            return;
        }
        if (selectedItem != i)
            return;
        Select(-1);
        GlobalStatistics.JEItem item = itemsBound[i];
        if (item.itemsOnLevel <= 0 || itemsToThrow[i] == null)
            return;
        Vector3 from = (SniperMouse.Singleton != null ? SniperMouse.Singleton.transform.position : transform.position) + throwOffset;
        Launch(itemsToThrow[i], item.usage, from, AimPoint(from));
        item.UseItem(1);
        itemNbrLabel[i].text = item.itemsOnLevel.ToString();
        if (item.itemsOnLevel <= 0)
            OnTriggerExtensions.Trigger(guiItemBinder[i].onEmpty);
    }

    /// <summary>
    /// Throws a registered item from one point to another without using one up (skills throw this
    /// way). Null when the item is not registered or has nothing to throw.
    /// </summary>
    public static GameObject ThrowItem(GlobalStatistics.JEItem.UsableItems item, Vector3 from, Vector3 to)
    {
        GlobalStatistics.JEItem found;
        if (!GlobalStatistics.allItems.TryGetValue(item, out found) || found.throwItem == null)
            return null;
        return Launch(found.throwItem, found.usage, from, to);
    }

    void Select(int i)
    {
        selectedItem = i;
        if (SniperScope.instance != null)
            SniperScope.instance.throwItem = i >= 0;
    }

    Vector3 AimPoint(Vector3 from)
    {
        Camera cam = SniperScope.MainCamera;
        Ray ray = cam != null ? cam.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0)) : new Ray(from, transform.forward);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, throwDistance))
            return hit.point;
        return ray.GetPoint(throwDistance);
    }

    // ThrowStraight flies along the line at a fixed speed; other items go up at 45 degrees and land
    // on the target under gravity.
    static GameObject Launch(GameObject prefab, GlobalStatistics.JEItem.UsageForm usage, Vector3 from, Vector3 to)
    {
        Vector3 line = to - from;
        GameObject thrown = JERecyclePool.Create(prefab, from, line.sqrMagnitude > 0 ? Quaternion.LookRotation(line) : Quaternion.identity);
        Rigidbody body = thrown.GetCachedComponentInChildren<Rigidbody>();
        if (body == null)
            return thrown;
        if (usage == GlobalStatistics.JEItem.UsageForm.ThrowStraight)
        {
            body.velocity = line.normalized * StraightSpeed;
            return thrown;
        }
        // At 45 degrees the arc reaches rise h at horizontal distance d when v² = g·d² / (d − h).
        float h = line.y;
        line.y = 0;
        float d = line.magnitude;
        float speed = Mathf.Sqrt(Physics.gravity.magnitude * d * d / Mathf.Max(d - h, 0.1f));
        body.velocity = (line.normalized + Vector3.up).normalized * speed;
        return thrown;
    }
}
