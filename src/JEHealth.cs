/*
 * Tracks an NPC's health: each hit passes through matching body parts and a default part that
 * rescale it, and the results pile up in a per-frame total. Update subtracts that total once, and
 * after health reaches zero the next Update deactivates the NPC's object.
 */
using UnityEngine;

[System.Serializable]
public class JEDamage
{
    public float amount;
    public float duration;

    public Globals.DamageType damageType;

    [HideInInspector]
    public float calculatedDamage;
}

public class JEHealth : MonoBehaviour 
{

    public float maxHealth = 100;
    public float currentHealth;

    public JENPCBase npc;
    public JEHealthPart defaultPart;
    public JEHealthPart[] parts;

    private JEDamage frameDamage = new JEDamage();

    private bool dead;

    void Start()
    {
        currentHealth = maxHealth;
    }

    public void DoDamage(JEDamage damage, Collider collider, Globals.HitZones zone = Globals.HitZones.NotSpecific)
    {
        // Reset damage
        damage.calculatedDamage = damage.amount;

        // Each part whose collider or zone matches rescales calculatedDamage in turn, so modifiers
        // compound, and the default part always applies last. Example: amount 20, a matched part
        // scaling by 0.5 and the default by 0.8 gives 8.
        for (int q = 0; q < parts.Length; q++)
        {
            if (parts[q].VerifyHit(collider, zone))
            {
                parts[q].CalculateDamage(npc, damage);
            }
        }
        defaultPart.CalculateDamage(npc, damage);
        
        frameDamage.calculatedDamage += damage.calculatedDamage;
    }

    public void DeathStarted()
    {

    }

    public void DeathCompleted()
    {
        npc.gameObject.SetActive(false);
    }

	void Update () 
	{
        if (dead)
        {
            DeathCompleted();
            return;
        }

        // Totals at or below Globals.EPSILON stay pending and add up with later hits.
        if (frameDamage.calculatedDamage > Globals.EPSILON)
        {
            // Damage done
            currentHealth -= frameDamage.calculatedDamage;
            frameDamage.calculatedDamage = 0f;
            if (currentHealth <= 0f)
            {
                dead = true;
                DeathStarted();
            }
        }
	}
}
