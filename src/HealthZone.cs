/*
 * Holds one hit zone's settings and a damage counter, currentHealth, which TriggerAnimation spends
 * and refills from localHealth once it reaches zero.
 */
using UnityEngine;
using System.Collections.Generic;


public class HealthZone
{
	public GameObject healthZone;
	public float stunTimeOnAnimationsOnZone;
	public List<AnimationClip> animationsOnZone;
	public List<AnimationClip> deathAnimations;
	public Globals.HitZones zone;
	public Globals.DeathType deathType;
	private float _localHealth;
	public float currentHealth;
	public float damageModifier = 1f;

	public HealthZone(Globals.HitZones Zone, GameObject HealthZone, float DamageModifier, float StunTimeOnAnimationsOnZone, List<AnimationClip> AnimationsOnZone, List<AnimationClip> DeathAnimations)
	{
		zone = Zone;
		deathType = Globals.DeathType.None;
		damageModifier = DamageModifier;
		healthZone = HealthZone;
		stunTimeOnAnimationsOnZone = StunTimeOnAnimationsOnZone;
		animationsOnZone = AnimationsOnZone;
		deathAnimations = DeathAnimations;
	}

	public float localHealth
	{
		get
		{
			return _localHealth;
		}
		// Assigning localHealth also refills currentHealth, so the counter starts full.
		set
		{
			_localHealth = value;
			ResetHealth();
		}
	}

	public void ResetHealth()
	{
		currentHealth = localHealth;
	}

	/// <summary>
	/// With localHealth 30 and hits of 20, the first call leaves 10 and returns false; the second
	/// reaches -10, refills to 30 and returns true.
	/// </summary>
	public bool TriggerAnimation(float dam)
	{
		currentHealth -= dam;
		if (currentHealth <= 0)
		{
			ResetHealth();

			return true;
		}
		return false;
	}
}
