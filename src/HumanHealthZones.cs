using System;
using UnityEngine;
using System.Collections.Generic;

//used by humanbase, holds a list of hit zones and their properties
//makes it possible to have various damage modifiers and animations
//to play on different types of hits from different directions
public class HumanHealthZones : MonoBehaviour
{
    public List<AnimationClip> deathAnimations;
	public Globals.HitZones[] hitzones = new Globals.HitZones[] 
	{
		Globals.HitZones.Head,
		Globals.HitZones.RightArm,
		Globals.HitZones.LeftArm,
		Globals.HitZones.Torso,
		Globals.HitZones.LeftLeg,
		Globals.HitZones.RightLeg
	};

	public GameObject[] healthZone = new GameObject[6];

	public float[] damageFactor = new float[6];

	public float[] stunTimeOnAnimationsOnZone = new float[6];
	public float[] localHealth = new float[6];
	public AnimationClip[] animationsOnZone = new AnimationClip[6];
	[HideInInspector]
	public List<List<AnimationClip>> deathAnimationsOnZones = new List<List<AnimationClip>>();
	[HideInInspector]
	public List<List<AnimationClip>> stateSpecificDamage = new List<List<AnimationClip>>();
	[HideInInspector]
	public List<List<AnimationClip>> stateSpecificDeath = new List<List<AnimationClip>>();
	[HideInInspector]
	public Dictionary<string, List<AnimationClip>> deathByTypeDescription = new Dictionary<string, List<AnimationClip>>();
	[Serializable]
	public class ExtraAnimations
	{
		public ActionBase.ActiveState state;
		public Globals.HitZones zone;
		public Globals.DeathType deathType;
		public bool isDeathClip;
		public AnimationClip clip;
	}
	public List<ExtraAnimations> extraAnimations = new List<ExtraAnimations>();

	public HealthZone[] healthZones = new HealthZone[6];
	List<List<AnimationClip>> internalAnimationsOnZone = new List<List<AnimationClip>>();
	// used by healthZoneDamage to get a verbose description of the torso damage,
	//what zones and possible animations that can be played on damage
	void Start () 
	{
		//arrays must be the same length.
		if (hitzones.Length != animationsOnZone.Length)
			throw new UnityException("In " + gameObject.name + " the animations are not set to the same number of hit zones");

		//get a list of possible active states
		var activeStates = System.Enum.GetValues(typeof(ActionBase.ActiveState));
		//create a list of lists for the extra hits and death lists
		for (int i = 0; i < activeStates.Length; i++)
		{
			stateSpecificDamage.Add(new List<AnimationClip>());
			stateSpecificDeath.Add(new List<AnimationClip>());
		}

		//add the animations for each zone
		for (int i = 0; i < hitzones.Length; i++)
		{
			//add the damage animation
			List<AnimationClip> zoneDamageClips = new List<AnimationClip>();
			zoneDamageClips.Add(animationsOnZone[i]);
			internalAnimationsOnZone.Add(zoneDamageClips);
			//add the death animation
			deathAnimationsOnZones.Add(new List<AnimationClip>());
			//are there any leftover death clips that aren't classified
			if (deathAnimations != null)
				deathAnimationsOnZones[i].AddRange(deathAnimations);


		}
		
		//adds extra animations
		for (int i = 0; i < extraAnimations.Count; i++)
		{
			//get the zone number, which hasn't got to be the same as the 
			//commonly used zone
			int zoneToAddTo = (int)extraAnimations[i].zone;

			//add the extra animation to any zone that the animator told us to
			if (extraAnimations[i].state != ActionBase.ActiveState.None)
			{
				//different rules when an active state is specified
				//if it's a death clip, just add to the special animations
				if (extraAnimations[i].isDeathClip)				
					stateSpecificDeath[(int)extraAnimations[i].state].Add(extraAnimations[i].clip);
				else				
					stateSpecificDamage[(int)extraAnimations[i].state].Add(extraAnimations[i].clip);
			}
			else //just add it to zone animation as may be possible.
			{
				//if death clip...				
				if (extraAnimations[i].isDeathClip)
				{
					//if this is in fact a description animation (only added via deathzone hit), add it in the dictionary.
					//use the reserved key.
					
					if (extraAnimations[i].deathType != Globals.DeathType.None)
					{
						// The death type's name is the key, and every clip for that type is
						// gathered under it.
						var key = extraAnimations[i].deathType.ToString();
						List < AnimationClip>  foundAnims;
						if (!deathByTypeDescription.TryGetValue(key, out foundAnims))
						{
							foundAnims = new List<AnimationClip>();
							deathByTypeDescription.Add(key, foundAnims);
						}						
						foundAnims.Add(extraAnimations[i].clip);
					}
					else //else it's a general death clip added to the zone					
						deathAnimationsOnZones[zoneToAddTo].Add(extraAnimations[i].clip);
				}
				else //just a general added damage animation :)					
					internalAnimationsOnZone[zoneToAddTo].Add(extraAnimations[i].clip);
			}
		}

		//finally create the healthzones on the healthbase
		if (hitzones.Length != healthZone.Length)
			throw new UnityException("In " + gameObject.name + " the healthzones are not set to the same number of hit zones");
		
		for (int i = 0; i < hitzones.Length; i++)
		{
			
			// The zone enum is made from the index, not taken from hitzones[i], so both need the
			// same order.
			healthZones[i] = new HealthZone((Globals.HitZones)i, healthZone[i], damageFactor[i], stunTimeOnAnimationsOnZone[i], internalAnimationsOnZone[i], deathAnimationsOnZones[i]);
				if (localHealth.Length > i)
					healthZones[i].localHealth = localHealth[i];
		}
	}
}
