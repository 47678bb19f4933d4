/*
 * A component whose Start, Update and Unlock methods all have empty bodies.
 */
using Assets.Scripts.System.Common;
using SharedAssets.Scripts.General.Settings;

using UnityEngine;

public class SniperUnlockables : MonoBehaviour
{
	void Start() {
	}
	
	void Update()
	{
	}

	public void Unlock()
	{
		
	}
	
    
}
