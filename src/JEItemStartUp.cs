/*
 * On Awake, seeds saved item counts from the paired lists, where item[i] gets nbr[i]. With
 * writeOnlyIfMissing, the default of -1 marks a missing key, so existing counts are kept.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.System.Security;

public class JEItemStartUp : MonoBehaviour {

	
	public bool write = true;
	public bool writeOnlyIfMissing = true;
	public List<GlobalStatistics.JEItem.UsableItems> item = new List<GlobalStatistics.JEItem.UsableItems> ();
	public List<int> nbr = new List<int>();
	// Use this for initialization
	void Awake () {

		if (write) {
			for (int i = 0; i < item.Count; i++) {
				if(item[i] != GlobalStatistics.JEItem.UsableItems.None)
				{
					if(writeOnlyIfMissing && JEDataAccess.GetInt("totItems" + item[i].ToString(), -1) != -1)
						continue;
					// nbr must have at least as many entries as item, or this index goes out of
					// range.
					JEDataAccess.SetInt("totItems" + item[i].ToString(), nbr[i]);
				}
			}
		}
	}
}
