/*
 * Represents one damageable body part: it decides whether a hit belongs to it and rescales the
 * damage passing through it. A part can hold its own health pool that soaks damage until it is
 * spent, passing only the overflow on, and then fires its destroyed hooks.
 */
using UnityEngine;

using System.Collections.Generic;

public class JEHealthPart : MonoBehaviour 
{
    [System.Serializable]
    public class ExtraAnimations
    {
        public ActionBase.ActiveState state;
        public bool isDeathClip;
        public Globals.DeathType deathType;
        public AnimationClip clip;
        public float time = -1;
    }

    [System.Serializable]
    public class DamageTable
    {
        public Globals.DamageType damageType;
        public float damageModifier = 1.0f;
    }

    public DamageTable[] damageTable;

    public List<ExtraAnimations>  animations = new List<ExtraAnimations>();

    public bool useLocalHealth;
    public float localHealth;

    public bool deactivateOnLocallyDestroyed = true;

    public Globals.HitZones zoneName;
    public Collider damageCollider;
    public Vector2 damageModifierRange = new Vector2(0, 1);
    public Vector2 stunTimeRange = new Vector2(0, 1);

    public OnTriggerInteraction onDestroyed;
    public GameObject simpleDisableOnDestroyed;

    public JEConditionHolder condition;

    private bool damageDeactivated;

    public void CalculateDamage(JENPCBase npc, JEDamage damageIn)
    {
        // Since && binds tighter than ||, the part leaves the damage untouched when its local pool
        // is spent or its condition holder fails.
        if (useLocalHealth && localHealth <= 0f || (condition != null && !condition.Evaluate(npc)))
        {
            return;
        }

        // Random factor taken from damageModifierRange; with the default range (0, 1), 20 incoming
        // damage becomes anything from 0 to 20.
        float damage = damageIn.calculatedDamage * Random.Range(damageModifierRange.x, damageModifierRange.y);

        // Calculate damage
        if (damageIn.damageType != Globals.DamageType.Generic)
        {
            // Searching for corresponding damage on the table for the damage used.
            for (int q = 0; q < damageTable.Length; q++)
            {
                // Every entry with a matching type multiplies in, so duplicate entries compound;
                // Generic damage skips the table.
                if (damageTable[q].damageType == damageIn.damageType)
                {
                    damage *= damageTable[q].damageModifier;
                }
            }
        }

        if (useLocalHealth && localHealth > 0)
        {
            // Returns the damage to for the NPC manager.
            float nonDamageDealt = Mathf.Max(damage - localHealth, 0.0f);
            localHealth -= damage;
            if(localHealth <= 0)
            {
                // Both destruction hooks are used without null checks, so a part using local
                // health needs both assigned.
                onDestroyed.Trigger();
                simpleDisableOnDestroyed.SetActive(false);
                if (deactivateOnLocallyDestroyed)
                {
                    damageCollider.enabled = false;
                    damageDeactivated = true;
                }
            }
            damageIn.calculatedDamage = nonDamageDealt;
            return;
        }

        damageIn.calculatedDamage = damage;
    }

    /// <summary>
    /// A hit matches by exact collider or by zone alone; when NotSpecific is passed, every part
    /// whose zoneName is NotSpecific matches.
    /// </summary>
    public bool VerifyHit(Collider col, Globals.HitZones zone)
    {
        if (col != null && damageCollider != null && col == damageCollider)
        {
            return true;
        } 
        if (zone == zoneName)
        {
            return true;
        }
        return false;
    }
}
