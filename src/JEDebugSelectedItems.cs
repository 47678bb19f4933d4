/*
 * Manages the three selected item slots. The static helpers save and load the slots as enum names
 * in the saved data. The component's Update tries to select its configured items every frame until
 * every slot succeeds, then disables all non-selected items and turns itself off.
 */
using UnityEngine;
using System;
using Assets.Scripts.System.Security;

public class JEDebugSelectedItems : MonoBehaviour {

	bool selected = false;
	public GlobalStatistics.JEItem.UsableItems[] selectItem = new GlobalStatistics.JEItem.UsableItems[3] { GlobalStatistics.JEItem.UsableItems.None, GlobalStatistics.JEItem.UsableItems.None, GlobalStatistics.JEItem.UsableItems.None };


	public bool readFromFile = false;
	public bool[] itemCountDoesAffectDisc = new bool[3]{true, true, true};
	public int[] itemNbr = new int[3]{-1, -1, -1};

	void Start()
	{
		if(readFromFile)
			selectItem = GetAllSelectedItems();
	}

	public static GlobalStatistics.JEItem.UsableItems[] GetAllSelectedItems()
	{
		GlobalStatistics.JEItem.UsableItems[] slotItems = new GlobalStatistics.JEItem.UsableItems[3];
		for (int i = 0; i < 3; i++) {
			try{
				// A missing or empty name gives None. A name that fails to parse throws, and the
				// catch leaves that slot at the array's default value.
				var savedItem = JEDataAccess.GetString("selectItemSlot" + i);
				if(!string.IsNullOrEmpty(savedItem))
					slotItems[i] = (GlobalStatistics.JEItem.UsableItems)Enum.Parse(typeof(GlobalStatistics.JEItem.UsableItems), savedItem);
				else
					slotItems[i] = GlobalStatistics.JEItem.UsableItems.None;
			}catch(System.Exception) {
			}
		}
		return slotItems;
	}
	
	/// <summary>
	/// The array needs at least three entries; names are saved so that GetAllSelectedItems can
	/// parse them back.
	/// </summary>
	public static void SetAllSelectedItems(GlobalStatistics.JEItem.UsableItems[] selectItem)
	{
		for (int i = 0; i < 3; i++) {
			GlobalStatistics.SelectItem(selectItem[i], i);
			JEDataAccess.SetString("selectItemSlot" + i, selectItem[i].ToString());
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (selected) {
			this.enabled = false; 
			return;
		}
		bool allValid = true;
		// This loops over selectItem's own length, which is not fixed at three.
		for(int i = 0; i < selectItem.Length; i++)
		{
			if(!GlobalStatistics.SelectItem(selectItem[i], i))
				allValid = false;
			else {
				// The per-slot overrides apply only when both arrays reach this index. An itemNbr
				// of 0 or below keeps the level's own count.
				if(itemCountDoesAffectDisc.Length > i && itemNbr.Length > i)
				{
					if(GlobalStatistics.selectedItems[i] == null) continue;
					GlobalStatistics.selectedItems[i].modifyOnDisc = itemCountDoesAffectDisc[i];
					if(itemNbr[i] > 0)
						GlobalStatistics.selectedItems[i].itemsOnLevel = itemNbr[i];
				}
			}
		}
		if (allValid) {
			// Once set, the next Update disables the component, so the selection and the
			// DisableAllNonSelectedItems call run only once.
			selected = true;
			GlobalStatistics.DisableAllNonSelectedItems ();
		}
	}
	
}
