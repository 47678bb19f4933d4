/*
 * Publishes the last-awakened instance statically so other scripts can read its per-slot weapon
 * choices.
 */
using UnityEngine;

public class JEDebugSelectedWeapons : MonoBehaviour
{
	public GlobalStatistics.JEWeapon.Weapons[] weapons = new GlobalStatistics.JEWeapon.Weapons[3];

	public static JEDebugSelectedWeapons debugWeapons;

	void Awake()
	{
		debugWeapons = this;
	}
}
