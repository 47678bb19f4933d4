/*
 * Checks the set and, the first time it passes, fires firstTimeActivated and stores 1 under a key
 * built from the first weapon of the first three slot sets. That requires at least three non-empty
 * slot sets.
 */
using UnityEngine;
using Assets.Scripts.System.Security;

public class JEWeaponSetGUI : JEWeaponSet 
{
	/// <summary>
	/// Registers in the static list that ValidateSets walks; JEWeaponSet.OnDestroy removes it.
	/// </summary>
	void Awake()
	{
		JEWeaponSet.sets.Add(this);
	}

	public OnTriggerInteraction firstTimeActivated;

	public bool debugTriggerAlways = false;
	
	public override void FullCheck()
	{
		var firstTimeKey = slotSets[0].slotSet[0].ToString()+slotSets[1].slotSet[0].ToString()+slotSets[2].slotSet[0].ToString();

		if(CheckSet())
		{
			if(JEDataAccess.GetInt(firstTimeKey, 0) == 0 || debugTriggerAlways)
			{
				this.firstTimeActivated.Trigger();
				JEDataAccess.SetInt(firstTimeKey, 1);
			}
		}
		
		gameObject.SetActive(false);
	}

	void OnEnable()
	{
		FullCheck();
	}
}
