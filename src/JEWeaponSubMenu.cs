/*
 * Holds an activeWeapon index and has no logic of its own.
 */
using UnityEngine;

public class JEWeaponSubMenu : MonoBehaviour 
{
	public int activeWeapon;
}
