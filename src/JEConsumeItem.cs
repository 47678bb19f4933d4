/*
 * Heals the current sniper by healHealth and returns true. It refuses and returns false only when
 * current health exactly equals the maximum.
 */
using UnityEngine;

public class JEConsumeItem : MonoBehaviour {

	public float healHealth = 100;

	public bool Consume()
	{
		if (SniperHealth.Current.healthBase.MaxHealth == SniperHealth.Current.healthBase.CurrentHealth)
			return false;
		SniperHealth.Current.healthBase.AddHealth (healHealth);
		return true;
	}
}
