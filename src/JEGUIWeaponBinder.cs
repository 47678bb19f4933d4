/*
 * Links a GUI weapon object to its SniperWeapon in GlobalStatistics.guiBinderWeapons, found by
 * weaponType, so that the weapon's weaponBinder points back here. It then hides the object until a
 * HUD slot shows it.
 */
using Assets.Scripts.System.Security;
using UnityEngine;
using JERecyclePool = Assets.Scripts.System.Common.JERecyclePool;

public class JEGUIWeaponBinder : MonoBehaviour
{
    public GlobalStatistics.JEWeapon.UsageForm usage;
    public GlobalStatistics.JEWeapon.Weapons weaponType;

    public OnTriggerInteraction Active;
    public OnTriggerInteraction DeActivate;
    public ButtonClicked buttonClicked;

    void Awake()
    {
        // Fails at load when buttonClicked isn't assigned.
        if (buttonClicked == null) throw new UnityException("Please check the variables on the SniperWeapon-script on " + gameObject.name);
        SniperWeapon weapon;
        if (GlobalStatistics.guiBinderWeapons.TryGetValue(weaponType, out weapon))
        {
        }
        // TryGetValue leaves weapon null when the type is missing, so this also covers an
        // absent weapon.
        if (weapon == null)
        {
            Debug.LogError("No weapon found for binder " + weaponType.ToString());
        }
        else
        {
            weapon.weaponBinder = this;
        }
        // Hidden even when no weapon was found; JEHUDWeaponSlot.WeaponSlotBind reparents and
        // reactivates it through weapon.weaponBinder.
        gameObject.SetActive(false);
    }
}
