/*
 * Keeps a static registry of sets that ValidateSets rechecks. Each entry in slotSets lists the
 * weapons allowed in the slot with the same index. A slot passes when the weapon stored for it
 * matches one entry, and a None entry matches any weapon. Enabling the object runs one check and
 * then deactivates it.
 */
using UnityEngine;
using System.Collections.Generic;
using JEWeapon = GlobalStatistics.JEWeapon;
using System;
using Assets.Scripts.System.Security;

public class JEWeaponSet : MonoBehaviour 
{
	public static List<JEWeaponSet> sets = new List<JEWeaponSet>();

	public OnTriggerInteraction activateOnSetAchieved;
	public OnTriggerInteraction deactivateOnSetRemoved;

	[Serializable]
	public class SlotSet
	{
		public JEWeapon.Weapons[] slotSet;
	}

	public List<SlotSet> slotSets;

	public static void ValidateSets()
	{
		foreach (var set in sets) 
		{
			set.FullCheck();
		}
	}

	void Awake()
	{
		sets.Add(this);
	}

	void OnDestroy()
	{
		sets.Remove(this);
	}

	public virtual void FullCheck()
	{
		CheckSet();
	}

	public bool CheckSet()
	{
		int slot = 0;

		foreach (var set in slotSets) 
		{

			// An empty slot list logs an error and fails without firing either trigger.
			if(set.slotSet.Length < 1)
			{
				Debug.LogError("Weapon Set Not correctly setup at "+gameObject.name);
				return false;
			}

			bool isValid = false;
			
			int i = 0;
			
			for (i = 0; i < set.slotSet.Length; i++) 
			{
				if(JEHUDWeaponSlot.ReadWeaponOnSlotFromDisc(slot) == set.slotSet[i] || set.slotSet[i] == JEWeapon.Weapons.None)
				{
					isValid = true;
					break;
				}
			}
			
			if(isValid == false)
			{
				// The first failing slot fires the removal trigger and stops, so later slots are
				// not checked.
				deactivateOnSetRemoved.Trigger();
				return false;
			}

			slot++;
		}
		
		activateOnSetAchieved.Trigger();
		return true;
	}

	void OnEnable()
	{
		CheckSet();
		gameObject.SetActive(false);
	}
}
