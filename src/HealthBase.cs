using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Health;
using Assets.Scripts.Base;
using static Assets.Scripts.System.Common.JERecyclePool;
using System.Linq;


/// <summary>
/// Per-object health: damage is accumulated during a frame and applied once in Update, which also
/// drives hit-stun and death animations and reports them to the ActionBase.
/// </summary>
[AddComponentMenu("Health/Health")]
public class HealthBase : JEResetableMonoObject, IHealth
{
	public GameObject healthZoneScriptObject;
	public GameObject actionHolder;
	#region health
	[HideInInspector]
	public HumanHealthZones hZScript;
	public List<HealthAffector> healthAffectors = new List<HealthAffector>();
	public List<JEDamageOverTime> damageOverTime = new List<JEDamageOverTime>();
	public float MaxHealth = 100;
	public float CurrentHealth = 100;
	HealthZoneDamage currentDamage;
	HealthZoneDamage defaultDamage;
	HealthZoneDamage lastDamage;
	ActionBase actionBase;	
	public bool IsDead { get { return  dead; } }
	float totalDamageThisTurn;
	float deathTurnDamage;
	float damageClipTimer;
	bool dead;
	bool playedDeath;
	WalkBase walkingAnimationHolder;
	#endregion		
	/*
	 * Forces an object dead this turn and updates surrounding code accordingly
	 */
	public void ForceDead(Globals.DeathType dt)
	{
		// The death type is written onto whichever damage record will drive the death animation,
		// so the forced death plays the matching clip.
		if (currentDamage!= null)
		{
			//replace damage currently done
			currentDamage.CarryDeath = dt;
		}
		else if (defaultDamage != null)
		{
			//no current damage, needs to set default death clip
			defaultDamage.CarryDeath = dt;
		}
		
		dead = true;
	}
	/*
	 * Resets when object is Disabled or Reset
	 */
	public override void Reset()
	{
		// Clearing these stops a reused object from replaying an old death or keeping damage over
		// time from its previous life.
		damageOverTime.Clear();
		currentDamage = null;
		lastDamage = null;
		damageClipTimer = 0;
		totalDamageThisTurn = 0;
		// Health goes back to full, and the connected bar takes this value as its baseline so it
		// does not show the refill as damage.
		CurrentHealth = MaxHealth;
		dead = false;
		playedDeath = false;
		enabled = true;		
		if (connectedHealthBar != null)
			connectedHealthBar.ResetHealth();
	}
	void Start()
	{
		if (actionHolder == null)
		{
			actionBase = GetComponent<ActionBase>();
			if (actionBase == null)
				Globals.GetActionOnObject(gameObject, out actionBase);				 
		}
		else
		{
			actionBase = actionHolder.GetComponent<ActionBase>();
			if (actionBase == null)
				throw new UnityException("There is no ActionBase for " + gameObject.name + " located on the ActionHolder " + actionHolder.gameObject.name);
		}
		//get livebody-animation set for this body
		if (healthZoneScriptObject != null)
		{
			//specialized damage and health zones
			hZScript = healthZoneScriptObject.GetComponent<HumanHealthZones>();
			// Zone 3 is the torso in the default hitzones order; its record supplies the death
			// clip when a death arrives without a hit record.
			defaultDamage = GetHealthDamageZone(3);
		}
	}
	void RunDeathAnimation(HealthZoneDamage cDamage)
	{			
		
		// The state is applied every frame, so the clip choice follows the current stance until
		// the death completes.
		if (actionBase != null)
			cDamage.SetCurrentActiveState(actionBase.activeState, hZScript);

		//wait for the death anim to end and call the turret that the animation has ended
		// A record without a death clip has nothing to wait for and completes at once.
		if (cDamage.DeathClip == null || damageClipTimer > GetComponent<Animation>()[cDamage.DeathClip.name].length && !GetComponent<Animation>().IsPlaying(cDamage.DeathClip.name))
		{
			if (actionBase != null)
				actionBase.OnDeathComplete();
			// Both records are cleared together, and disabling stops Update from completing the
			// death again through the default record or the no-animation branch.
			lastDamage = currentDamage = null;
			damageClipTimer = 0;
			enabled = false;
		}
		else
		{

			damageClipTimer += Time.deltaTime;
			if (!playedDeath)
			{

				if (cDamage.DeathClip != null)
				{
					// WrapMode.Once makes the clip stop, so the IsPlaying check can become false
					// and end the death.
					GetComponent<Animation>().wrapMode = WrapMode.Once;
					GetComponent<Animation>().CrossFade(cDamage.DeathClip.name, 0.1f);
				}
				playedDeath = true;
			}
		}
	}
	void Update()
	{		
		//if i'm dead			
		//I've got a deathzoneclip to play, run it
		if (dead && lastDamage != null)
		{
			RunDeathAnimation(lastDamage);			
		}		
		else if (dead && defaultDamage != null)
		{
			RunDeathAnimation(defaultDamage);			
		}
		//reset any stun clips
		//count down if there are any to be run			
		else if (!dead)
		{
			if (currentDamage != null)
			{			
					
				// The extra 0.1 s matches the crossfade time and the speed padding used when the
				// stun clip starts.
				if (damageClipTimer > currentDamage.DamageStunTime + 0.1f && (currentDamage.DamageClip == null || !GetComponent<Animation>().IsPlaying(currentDamage.DamageClip.name)))
				{
					if (actionBase != null)
						actionBase.OnDamageComplete();
					currentDamage = null;
					damageClipTimer = 0;
				}
				else							
					damageClipTimer += Time.deltaTime;
			}			 
			//compute damage for this turn
			ComputeTurnDamage();
		}
		else if (dead)
		{
			//no death animation to run, complete the death at once
			if (actionBase != null)
				actionBase.OnDeathComplete();
			else
				//no actionBase, turn off gameobject
				gameObject.SetActive(false);
			// Disabling stops this branch from firing OnDeathComplete again on later frames.
			enabled = false;
		}

	}
	/// <summary>
	/// Needs hZScript set and zoneId inside hitzones, healthZone and healthZones; the other arrays
	/// are only read when present, and the state clips only when there is an actionBase.
	/// </summary>
	public HealthZoneDamage GetHealthDamageZone(int zoneId)
	{
		AnimationClip animOnDamage = null;
		AnimationClip deathOnDamage = null;
		float stunTimeOnDamage = 0;
		Globals.HitZones hitZone = Globals.HitZones.NotSpecific;
		GameObject healthZone = this.gameObject;
		//gets the HealthZone, given that it exists.
		hitZone = hZScript.hitzones[zoneId];
		healthZone = hZScript.healthZone[zoneId];
		if (hZScript.animationsOnZone != null && hZScript.animationsOnZone.Length > 0)
			animOnDamage = hZScript.animationsOnZone[zoneId];
		if (hZScript.stunTimeOnAnimationsOnZone != null && hZScript.stunTimeOnAnimationsOnZone.Length > 0)
			stunTimeOnDamage = hZScript.stunTimeOnAnimationsOnZone[zoneId];
		// The general death clip is a fallback; a zone list with entries replaces it, and a state
		// list replaces both.
		if (hZScript.deathAnimations != null && hZScript.deathAnimations.Count > 0)
			deathOnDamage = hZScript.deathAnimations[0];
		//get all death animations for this zone
		if (hZScript.deathAnimationsOnZones.Count > zoneId)
		{
			if (hZScript.deathAnimationsOnZones[zoneId].Count > 0)
			{				
				//get a random anim
				int anim = UnityEngine.Random.Range(0, hZScript.deathAnimationsOnZones[zoneId].Count);
				deathOnDamage = hZScript.deathAnimationsOnZones[zoneId][anim];
			}
		}
		float dModifier = 1;
		// The modifier stays 1 for zones that have no configured damage factor.
		if (hZScript.damageFactor.Length > zoneId)
			dModifier = hZScript.damageFactor[zoneId];		

		//sets the extra animations to play given current state
		if (actionBase != null && actionBase.activeState != ActionBase.ActiveState.None)
		{
			// A list of damage/death animations for specified states, such as "Iskneeling Damage"			
			List< AnimationClip > DeathList = hZScript.stateSpecificDeath[(int)actionBase.activeState];
			List < AnimationClip> DamageList = hZScript.stateSpecificDamage[(int)actionBase.activeState];
			//if there are animation for this particular state, use them - chosen at random
			if (DamageList.Count > 0)			
				animOnDamage = DamageList[UnityEngine.Random.Range(0, DamageList.Count)];
			//same, but for the death anims...
			if (DeathList.Count > 0)			
				deathOnDamage = DeathList[UnityEngine.Random.Range(0, DeathList.Count)];			
		}
		//all done, create object and return
		return new HealthZoneDamage(hZScript.healthZones[zoneId], hitZone, this, this.gameObject, healthZone, animOnDamage, stunTimeOnDamage, deathOnDamage, dModifier, hZScript.deathByTypeDescription);
	}

	/// <summary>
	/// A hit location that matches no zone, including null, falls back to zone 0.
	/// </summary>
	public HealthZoneDamage GetHealthDamageZone(GameObject hitLocation = null)
	{
		int zone = 0;
		if (hZScript != null)
		{
			if (hZScript.healthZone != null && hZScript.healthZone.Length > 0)
			{

				for (int i = 0; i < hZScript.healthZone.Length; i++)
				{
					if (hitLocation == hZScript.healthZone[i])
					{
						zone = i;
						break;
					}						
				}
				return GetHealthDamageZone(zone);
			}

		}
		// With no zone data, a neutral record is returned: no clips, no stun time and a modifier
		// of 1.
		return new HealthZoneDamage(null,Globals.HitZones.NotSpecific, this, this.gameObject, this.gameObject, null, 0, null, 1, hZScript == null? null : hZScript.deathByTypeDescription); 
		//else just create new to match method signature, no use of it anyways.

	}
	/// <summary>
	/// Runs once per living frame: ticks damage over time, applies all accumulated damage, then
	/// raises damage and death events.
	/// </summary>
	void ComputeTurnDamage()
	{

		float bonusDamage = 0;
		// The loop runs backwards so RemoveAt does not skip the next entry.
		for (int i = damageOverTime.Count - 1; i >= 0; i--)
		{
			if (materialEffects == null)
				materialEffects = Globals.GetMaterial(this.gameObject);
			if (!damageOverTime[i].Completed)
			{					
				if (materialEffects != null)
					materialEffects.SetState(damageOverTime[i].action, true);				
				float tickDamage = damageOverTime[i].Damage(Time.deltaTime);
				// Hit effects are spawned only for real ticks, not for the zero returned between
				// ticks.
				if (tickDamage > 0.1f)
				{	 
					if (material == Assets.Scripts.Base.JEMaterialManager.MaterialType.None)
						material = Globals.GetMaterialType(this.gameObject);
					var materialManager = Globals.MaterialDictionary.GetMaterial(material, damageOverTime[i].action);
					if (materialManager != null)
					{
						GameObject healthZone = this.gameObject;
						if (hZScript != null)
						{
							//there are health zones, go find the torso one
							if (hZScript.healthZone != null && hZScript.healthZone.Length > 0)
							{

								for (int j = 0; j < hZScript.healthZone.Length; j++)
								{
									if (hZScript.hitzones[j] == Globals.HitZones.Torso)
									{
										healthZone = hZScript.healthZone[j];
										break;
									}	
								}								
							}							
						}
						// The effect faces the scope camera and is nudged 0.01 toward it so it
						// draws in front of the surface.
						Quaternion facingCamera = Quaternion.LookRotation(SniperScope.instance.scopeCamera.transform.position - healthZone.transform.position, Vector3.up);
						Vector3 towardCamera = SniperScope.instance.scopeCamera.transform.position - healthZone.transform.position;
						towardCamera.Normalize();
						materialManager.InstantiateHitEffect(healthZone.transform.position + towardCamera * 0.01f, facingCamera);
					}
					bonusDamage += tickDamage;
					
				}
			}
			else
			{
				if (materialEffects != null)
					materialEffects.SetState(damageOverTime[i].action, false);
				damageOverTime.RemoveAt(i);
			}

		}
		CurrentHealth -= (totalDamageThisTurn + bonusDamage);
		// Only the direct damage reaches OnDamage; damage over time lowers health without raising
		// it.
		if (currentDamage != null && actionBase != null) 
			actionBase.OnDamage(totalDamageThisTurn);
		deathTurnDamage = totalDamageThisTurn;
		if (CurrentHealth <= 0)
		{
			dead = true;
			if (actionBase != null)
			{
				//set the death type on actionbases
				if (currentDamage != null)
					actionBase.SetDeathType(currentDamage.CarryDeath);

				actionBase.OnDeath(totalDamageThisTurn);
			}
		}		

		// Damage accumulated by DoDamage is used in exactly one frame.
		totalDamageThisTurn = 0;
	}
	public void AddHealth(float addHealth)
	{
		CurrentHealth += addHealth; 
		// Health is capped at MaxHealth but has no lower bound, so a negative amount can drop it
		// below zero.
		CurrentHealth = Mathf.Min(MaxHealth, CurrentHealth);
	}
	/// <summary>
	/// Unlike the zone overload, this one still adds damage after death and plays no animation.
	/// </summary>
	public void DoDamage(float damage)
	{

		totalDamageThisTurn += damage;
	}
	public void DoDamage(HealthZoneDamage damage)
	{
		//already dead, don't do anything at all.
		if (dead) return;
		//does damage to health
		totalDamageThisTurn += damage.FullDamage;
		//if there's too much damage, send the message forward that this particular object will be completely dead after thes update
		if (totalDamageThisTurn > CurrentHealth)
		{
			if (actionBase != null)
				actionBase.RemoveFromGridAndDisablePhysics();					
		}
		//if there's no current damage overriding, this damaging overrides the current damage
		if (currentDamage == null) 
		{
			currentDamage = damage;
			//run the clip
			//damage anims that have no clips still play their methods
			if (currentDamage.DamageClip != null)
			{
				//damage clips start the count
				damageClipTimer = currentDamage.DamageStunTime;
				// A zone plays its clip only when its own local health runs out, which limits hits
				// on tough zones.
				if (currentDamage.ownerHealth == null || currentDamage.ownerHealth.TriggerAnimation(totalDamageThisTurn))
				{

					//only play non-death animations, death animations are played every frame until the object is removed or the Death clip
					if (currentDamage.DamageStunTime > 0)
					{
						GetComponent<Animation>().CrossFade(currentDamage.DamageClip.name, 0.1f);
						// The clip is stretched to cover the stun time, e.g. a 1 s clip with 0.9 s
						// stun plays at speed 1/1.0 = 1.
						GetComponent<Animation>()[currentDamage.DamageClip.name].speed = GetComponent<Animation>()[currentDamage.DamageClip.name].length / (currentDamage.DamageStunTime + 0.1f);
						damageClipTimer = 0;
					}
				}
				
			}
		}
		lastDamage = damage;
	}
	#region indicator
	[HideInInspector]
	public Healthbar connectedHealthBar;
	#endregion

	Assets.Scripts.Base.JEMaterialManager.MaterialType material;
	Assets.Scripts.Base.JEMaterial materialEffects;
}
