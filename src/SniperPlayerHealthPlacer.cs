using UnityEngine;

/// <summary>
/// Marks where a level puts the sniper's health object: the last enabled placer is the active one.
/// </summary>
public class SniperPlayerHealthPlacer : MonoBehaviour
{
    public static SniperPlayerHealthPlacer activePlacement;

    void OnEnable()
    {
        activePlacement = this;
    }

    void OnDisable()
    {
        if (activePlacement == this)
            activePlacement = null;
    }
}
