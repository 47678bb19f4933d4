using UnityEngine;


public class JEGUISelectWeapon : MonoBehaviour
{
	public GlobalStatistics.JEWeapon.Weapons weaponType;


	void Awake()
	{
		// Keyed by the enum name. Add throws if two objects share a weaponType.
		JEGUISelectWeaponSlot.guiSelectWeapons.Add(weaponType.ToString(), this);
	}
}
