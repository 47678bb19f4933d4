/*
 * Picks the weapon an in-game HUD slot holds and parents that weapon's GUI binder object under the
 * slot. Awake registers the slot in SniperWeaponSwitcher.weaponSlotsUsed and chooses the weapon. A
 * JEDebugSelectedWeapons instance or forceBinding takes priority, otherwise the stored menu choice
 * is used, and an empty slot 0 falls back to AWPMagnum. Update retries WeaponSlotBind until that
 * weapon appears in guiBinderWeapons.
 */
using Assets.Scripts.System.Security;
using UnityEngine;

public class JEHUDWeaponSlot : MonoBehaviour
{
	public int weaponSlot;
	public bool forceBinding = false;
	public GlobalStatistics.JEWeapon.Weapons autoBoundWeapon;

	public JEGUIWeaponBinder autoBoundWeaponObject;

	GlobalStatistics.JEWeapon.Weapons itemToMove;
	bool findContainerAndPlace = false;

	void Awake()
	{
		SniperWeaponSwitcher.weaponSlotsUsed[weaponSlot] = this;
		InitialBind();
	}

	void InitialBind()
	{
		// Any debug instance forces binding, even when its array is too short for this slot; in
		// that case autoBoundWeapon keeps its inspector value.
		if (JEDebugSelectedWeapons.debugWeapons != null && JEDebugSelectedWeapons.debugWeapons.weapons != null)
		{
			forceBinding = true;
			if (JEDebugSelectedWeapons.debugWeapons.weapons.Length > weaponSlot)
				autoBoundWeapon = JEDebugSelectedWeapons.debugWeapons.weapons[weaponSlot];
		}
		if (forceBinding)
		{
			// A forced None leaves the slot empty and also skips the slot-0 default below.
			if (autoBoundWeapon == GlobalStatistics.JEWeapon.Weapons.None)
			{
				return;
			}
			Debug.Log("WeaponSlot " + weaponSlot + " forced to " + autoBoundWeapon.ToString());
			findContainerAndPlace = true;
			itemToMove = autoBoundWeapon;
			return;
		}

		var savedWeapon = JEDataAccess.GetString(JEGUISelectWeaponSlot.selectedWeaponSlotString + weaponSlot);
		if (!string.IsNullOrEmpty(savedWeapon))
		{
			try
			{
				autoBoundWeapon = itemToMove = (GlobalStatistics.JEWeapon.Weapons)System.Enum.Parse(typeof(GlobalStatistics.JEWeapon.Weapons), savedWeapon);
				findContainerAndPlace = true;
			}
			catch (System.Exception ex)
			{
				Debug.LogError(ex.ToString());
			}
		}

		// Also applies when the stored name failed to parse, because itemToMove is still None
		// then.
		if (weaponSlot == 0 && itemToMove == GlobalStatistics.JEWeapon.Weapons.None)
		{
			autoBoundWeapon = itemToMove = GlobalStatistics.JEWeapon.Weapons.AWPMagnum;
			findContainerAndPlace = true;
		}
	}
	public static GlobalStatistics.JEWeapon.Weapons ReadWeaponOnSlotFromDisc(int slotnbr)
	{
		var savedWeapon = JEDataAccess.GetString(JEGUISelectWeaponSlot.selectedWeaponSlotString + slotnbr);
		if (!string.IsNullOrEmpty(savedWeapon))
		{
			try
			{
				return (GlobalStatistics.JEWeapon.Weapons)System.Enum.Parse(typeof(GlobalStatistics.JEWeapon.Weapons), savedWeapon);
			}
			catch (System.Exception ex)
			{
				Debug.LogError(ex.ToString());
			}
		}
		return GlobalStatistics.JEWeapon.Weapons.None;
	}

	public void WeaponSlotBind()
	{
		SniperWeapon weapon;
		if (findContainerAndPlace && GlobalStatistics.guiBinderWeapons.TryGetValue(itemToMove, out weapon))
		{
			findContainerAndPlace = false;
			autoBoundWeaponObject = weapon.weaponBinder;
			autoBoundWeaponObject.transform.parent = gameObject.transform;
			autoBoundWeaponObject.transform.localPosition = Vector3.zero;
			autoBoundWeaponObject.transform.localScale = Vector3.one;
			autoBoundWeaponObject.gameObject.SetActive(true);
			// Disabling the component stops Update, so the binder is moved at most once per
			// enable.
			enabled = false;
		}
	}

	void Update()
	{
		WeaponSlotBind();
	}
}
