/*
 * On enable, adds coins, stars, XP and item counts to the saved statistics, saves, and then
 * disables itself, so each re-enable grants the award again. With awardOnce, a saved flag keyed by
 * uniqueIdentifier allows only the first grant.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Assets.Scripts.System.Security;

public class JEAwards : MonoBehaviour {

	[Serializable]
	public class ItemAmount
	{
		public GlobalStatistics.JEItem.UsableItems itemType;
		public int nbrItems;
	}

	public int coinsAwarded;

	public int starsAwarded;

	public int xpAward;
	public List<ItemAmount> itemGroups = new List<ItemAmount>();

	public bool awardOnce;
	public string uniqueIdentifier = string.Empty;
	// Use this for initialization
	void OnEnable ()
	{
		if(awardOnce)
		{
			if(JEDataAccess.GetBool("JEAwards" + uniqueIdentifier, false))
			{
				enabled = false;
				return;
			}
			else
			{
				// The flag is saved before anything is granted, and the whole award is written by
				// the Save call further down.
				JEDataAccess.SetBool("JEAwards" + uniqueIdentifier, true);
			}
		}

		GlobalStatistics.AllaMynt += coinsAwarded;
		if(GlobalStatistics.CurrentLevel != null)
			GlobalStatistics.CurrentLevel.CoinsCollected += coinsAwarded;
		for (int i = 0; i < itemGroups.Count; i++)
		{
			ItemAmount ia = itemGroups[i];
			// Entries left as None are ignored, so they add nothing.
			if(ia.itemType != GlobalStatistics.JEItem.UsableItems.None)
			{
				int itemSum = JEDataAccess.GetInt("totItems" + ia.itemType.ToString(), 0);
				itemSum += ia.nbrItems;
				JEDataAccess.SetInt("totItems" + ia.itemType.ToString(), itemSum);
			}
		}

		GlobalStatistics.Stjarnor += starsAwarded;
		GlobalStatistics.AddXp (xpAward);
		JEDataAccess.Save ();
		enabled = false;
		Debug.Log ("JEAward triggered added " + coinsAwarded + " coins, Current level exists " + (GlobalStatistics.CurrentLevel != null));
	}
}
