/*
 * Carries the damage to be dealt to one hit zone together with the animation clips used when it
 * hurts or kills. Setting CarryDeath or an active state swaps DeathClip for a clip chosen at
 * random from the matching list, and FullDamage scales the damage by the zone's factor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HealthAffector
{
    public float damageMultiplier = 1.0f;
    public HealthAffector(float multi)
    {
        this.damageMultiplier = multi;
    }
}


public class HealthZoneDamage
{
    public HealthZoneDamage(HealthZone owner, Globals.HitZones zone, HealthBase healthBase, GameObject boundingZone, GameObject healthZone, AnimationClip damageClip, float damageStunTime, AnimationClip deathClip, float damageFactor, Dictionary<string, List<AnimationClip>> dByTypeDescription)
    {
        this.ownerHealth = owner;
        this.deathByTypeDescription = dByTypeDescription;
        this.Zone = zone;
        this.BoundingZone = boundingZone;
        this.HealthBase = healthBase;
        this.HealthZone = healthZone;
        this.DamageClip = damageClip;
        this.DamageStunTime = damageStunTime;
        this.DamageFactor = damageFactor;
        // The constructor's clip is kept as originalDeathClip so CarryDeath can fall back to it
        // when no list matches the death type.
        this.originalDeathClip = this.DeathClip = deathClip;

    }

    public Globals.HitZones Zone;
    public HealthBase HealthBase;
    public GameObject BoundingZone;
    public GameObject HealthZone;
    public AnimationClip DamageClip;
    public AnimationClip originalDeathClip;
    public AnimationClip DeathClip;
    public HealthZone ownerHealth;
    public float Damage;
    public float DamageStunTime;
    public float DamageFactor = 1.0f;
    public Dictionary<string, List<AnimationClip>> deathByTypeDescription;
    private Globals.DeathType _carryDeath = Globals.DeathType.Normal;
    private int selectedDeath = -1;
    
    public Globals.DeathType CarryDeath
    { 
        get { return _carryDeath;}
        // The list is looked up by the enum's name; Random.Range with ints excludes the upper
        // bound, so any index from 0 to Count minus 1 can be picked.
        set { 
            _carryDeath = value;

            if( this.deathByTypeDescription != null )
            { 
                List<AnimationClip> list = null;
                if(deathByTypeDescription.TryGetValue(_carryDeath.ToString(), out list))
                {
                    this.DeathClip = list[UnityEngine.Random.Range(0, list.Count)];
                }else
                {
                    this.DeathClip = this.originalDeathClip;
                }
            }
        }
    }

    public void SetCurrentActiveState(ActionBase.ActiveState state, HumanHealthZones hz)
    {
        if (state != ActionBase.ActiveState.None && hz != null)
        {
            List<AnimationClip> list = hz.stateSpecificDeath[(int)state];
            if (list.Count > 0)
            {
                // The index is picked once per instance and reused on later calls, so repeated
                // state updates keep showing the same clip.
                if (this.selectedDeath < 0)
                    this.selectedDeath = UnityEngine.Random.Range(0, list.Count);

                this.DeathClip = list[this.selectedDeath];
            }
        }
    }

    /// <summary>
    /// Damage times DamageFactor, so 20 damage on a zone with factor 1.5 gives 30.
    /// </summary>
    public float FullDamage 
    { 
        get { return Damage * DamageFactor; } 
    }


}
