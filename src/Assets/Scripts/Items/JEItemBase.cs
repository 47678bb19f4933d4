/*
 * Stores item counts and the three selected item slots in a save buffer and restores them, and
 * registers each scene item with GlobalStatistics. SerializeAllItems writes the number of
 * item-type names, then one count per name, then three slot values; DeserializeAllItems reads the
 * same fields in the same order. Awake puts the item into GlobalStatistics.allItems, replacing any
 * entry already held for its type. Update then looks up the item's GUI prefab once.
 */
using UnityEngine;
using System;
using Assets.Scripts.System.Security;

namespace Assets.Scripts.Items
{
	public class JEItemBase : MonoBehaviour {
			
		public GlobalStatistics.JEItem item;
		public bool connected = false;
		public bool readItemsFromFile = true;
		public static int SerializeAllItems(byte[] data, int startPos)
		{
			// The order of Enum.GetNames sets the buffer layout, so reordering the enum moves
			// counts between item types when an older buffer is loaded.
			string[] objectTypes = Enum.GetNames(typeof(GlobalStatistics.JEItem.UsableItems));
			startPos = JEDataSerialization.Serialize(data, startPos, objectTypes.Length);
			for (int i = 0; i < objectTypes.Length; i++)
			{
				int amount = JEDataAccess.GetInt("totItems" + objectTypes[i],0);
				// Out-of-range counts become 0 and are not clamped: a stored 150000 is written as
				// 0, not 100000.
				if(amount < 0)
					amount = 0;
				if(amount > 100000)
					amount = 0;
				startPos = JEDataSerialization.Serialize(data, startPos, amount);
			}
			// store the selected items
			GlobalStatistics.JEItem.UsableItems[] slotItems = JEDebugSelectedItems.GetAllSelectedItems();
			for (int i = 0; i < 3; i++) {
				startPos = JEDataSerialization.Serialize(data, startPos, (int)slotItems[i]);
			}
			return startPos;
		}
		
		public static int DeserializeAllItems(byte[] data, int startPos)
		{
			string[] objectTypes = Enum.GetNames(typeof(GlobalStatistics.JEItem.UsableItems));
			int nbrOfNames = 0;
			// The leading count must be read first because the number of count fields that follow
			// depends on it.
			JEDataSerialization.DeserializeTo(data, ref startPos, ref nbrOfNames);
			// The stored name count drives the loop; entries past the enum's names are read and
			// skipped.
			for (int i = 0; i < nbrOfNames; i++)
			{
				int amount = 0;
				JEDataSerialization.DeserializeTo(data, ref startPos, ref amount);
				if(amount < 0)
					amount = 0;
				if(amount > 100000)
					amount = 0;
				if(i < objectTypes.Length)
					JEDataAccess.SetInt("totItems" + objectTypes[i], amount);
			}
			//selected items
			GlobalStatistics.JEItem.UsableItems[] slotItems = new GlobalStatistics.JEItem.UsableItems[3];
			for (int i = 0; i < 3; i++) {
				int itemSlot = 0;
				JEDataSerialization.DeserializeTo(data, ref startPos, ref itemSlot);
				try{
					slotItems[i] = (GlobalStatistics.JEItem.UsableItems)itemSlot;
				}catch(Exception) {
					slotItems[i] = GlobalStatistics.JEItem.UsableItems.None;
				}
			}
			// This both selects the items in GlobalStatistics and saves their names, so loading
			// also changes the live selection.
			JEDebugSelectedItems.SetAllSelectedItems(slotItems);
			return startPos;
			
		}


		// Use this for initialization
		void Awake () {
			if (item.itemType == GlobalStatistics.JEItem.UsableItems.None) {
				throw new UnityException("You may not set a JEItemBase to type None, change it to continue! at " + gameObject.name);
			}

			GlobalStatistics.JEItem duplicate;
			// Dictionary.Add throws on an existing key, so the old entry has to be removed before
			// the Add below.
			if (GlobalStatistics.allItems.TryGetValue(item.itemType, out duplicate))
			{
				Debug.Log("An item has already been registered for this type " + item.itemType.ToString() +" on " + gameObject.name + " removing old");
				GlobalStatistics.allItems.Remove(item.itemType);
				Debug.LogWarning ("Removing old item and replacing it with a new.");
			}

			item.SetupAllValues ();
			GlobalStatistics.allItems.Add (item.itemType, item);
		}

		void Update()
		{
			// If no prefab is found, the exception is thrown before connected is set, so the
			// lookup is retried every frame.
			if (connected)
				return;
			item.autoBindPrefab = GlobalStatistics.GetItemUsageGUI (item.usage, item.itemType);
			if(item.autoBindPrefab == null)
				throw new UnityException("No prefab found for " + item.itemType + " " + item.usage + " on " + gameObject.name);
			connected = true;
		}
	}

}
