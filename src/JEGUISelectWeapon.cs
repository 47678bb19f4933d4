using UnityEngine;


public class JEGUISelectWeapon : MonoBehaviour
{
	public GlobalStatistics.JEWeapon.Weapons weaponType;


	void Awake()
	{
		// Keyed by the enum name; a reloaded menu replaces the earlier object.
		JEGUISelectWeaponSlot.guiSelectWeapons[weaponType.ToString()] = this;
	}
}
