/*
 * Holds references to a main and a secondary hand object; its Start, SetWeapon and Update do
 * nothing.
 */
using UnityEngine;

public class WeaponHolder : MonoBehaviour
{
	
	public GameObject weaponHandMain;
	public GameObject weaponHandSecondary;

    GameObject weapon;

	void Start () 
    {
	
	}
	
	public void SetWeapon(GameObject newWeapon)
    {
		
	}

	void Update () 
    {
	}
}
