/*
 * Keeps a menu weapon slot's stored choice and the draggable icon sitting in it in step. Slots
 * register by number in weaponSlots, and icons register by enum name in guiSelectWeapons. Start
 * loads the stored choice and flags it for placing. Each frame PlaceVisuals drops that icon into
 * the slot's container, and Update stores the type of any different icon it finds under the slot.
 */
using System.Collections.Generic;
using UnityEngine;

public class JEGUISelectWeaponSlot : MonoBehaviour
{
	public static Dictionary<string, JEGUISelectWeapon> guiSelectWeapons = new Dictionary<string, JEGUISelectWeapon>();
	public static Dictionary<string, JEGUISelectWeaponSlot> weaponSlots = new Dictionary<string, JEGUISelectWeaponSlot>();
	/// <summary>
	/// Key prefix for the stored choice; slot 2 reads the key "selectedWeaponSlot2", and
	/// JEHUDWeaponSlot reads the same keys.
	/// </summary>
	public static string selectedWeaponSlotString = "selectedWeaponSlot";
	public int weaponSlot;


	bool findContainerAndPlace;
	GlobalStatistics.JEWeapon.Weapons itemToMove;
	/// <summary>
	/// Set once Drop is issued and cleared when the container holds the icon, so Drop isn't
	/// repeated every frame while the icon moves.
	/// </summary>
	bool placing;


	void Awake()
	{
		// Remove first so a reloaded slot with the same number replaces the old entry instead of
		// throwing on a duplicate key.
		weaponSlots.Remove(weaponSlot.ToString());
		weaponSlots.Add(weaponSlot.ToString(), this);
	}

	// Use this for initialization
	void Start()
	{
		var savedWeapon = GetWeaponSlot(weaponSlot);
		if (savedWeapon != GlobalStatistics.JEWeapon.Weapons.None)
		{
			itemToMove = savedWeapon;
			findContainerAndPlace = true;
		}
	}


	/// <summary>
	/// Returns None for a missing or empty key and for text that isn't an enum name; parse errors
	/// are logged, not thrown.
	/// </summary>
	public static GlobalStatistics.JEWeapon.Weapons GetWeaponSlot(int weaponSlot)
	{
		var savedWeapon = Assets.Scripts.System.Security.JEDataAccess.GetString(selectedWeaponSlotString + weaponSlot);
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

	void PlaceVisuals()
	{
		JEGUISelectWeapon visualWeapon;
		if (findContainerAndPlace && guiSelectWeapons.TryGetValue(itemToMove.ToString(), out visualWeapon))
		{
			var container = gameObject.GetComponent<DragDropContainer>();
			var item = visualWeapon.gameObject.GetComponent<JEDragDropItem>();
			if (container.OccupiedBy != item && !placing)
			{
				// The current occupant goes back under its owner at local x and y of 0, keeping
				// its z, and the container is cleared before Drop.
				if (container.OccupiedBy != null)
				{
					container.OccupiedBy.gameObject.transform.parent = container.OccupiedBy.owner.transform;
					var occupantZ = container.OccupiedBy.gameObject.transform.localPosition.z;
					container.OccupiedBy.gameObject.transform.localPosition = new Vector3(0, 0, occupantZ);
					container.OccupiedBy.currentOwner = container.OccupiedBy.owner;
					container.OccupiedBy = null;
				}

				item.Drop(true, container);
				placing = true;
			}
			else if (container.OccupiedBy == item) placing = false;
			// Once the item is in place the slot stops placing it, so it can be dragged out.
			findContainerAndPlace = placing;
		}
	}
	// Update is called once per frame
	void Update()
	{
		PlaceVisuals();
		var weapon = gameObject.GetComponentInChildren<JEGUISelectWeapon>();
		if (weapon != null && weapon.weaponType != itemToMove)
		{
			AssignWeaponOnSlot(weapon.weaponType, weaponSlot);
		}
	}
	public static void AssignWeaponOnSlot(GlobalStatistics.JEWeapon.Weapons weapon, int weaponSlot)
	{
		// None clears the key and revalidates the sets, without calling Save or touching the
		// slot's pending icon.
		if (weapon == GlobalStatistics.JEWeapon.Weapons.None)
		{
			Assets.Scripts.System.Security.JEDataAccess.SetString(selectedWeaponSlotString + weaponSlot, string.Empty);
			JEWeaponSet.ValidateSets();
		}
		else
		{
			Assets.Scripts.System.Security.JEDataAccess.SetString(selectedWeaponSlotString + weaponSlot, weapon.ToString());
			JEGUISelectWeaponSlot slot;
			if (weaponSlots.TryGetValue(weaponSlot.ToString(), out slot))
			{
				slot.itemToMove = weapon;
				slot.findContainerAndPlace = true;
			}
			Assets.Scripts.System.Security.JEDataAccess.Save();
			JEWeaponSet.ValidateSets();
		}
	}
}
