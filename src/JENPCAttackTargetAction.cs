/*
 * Attacks the first of its targets in timed cycles. A cycle starts only while the target is within
 * startAttackDistance; otherwise the action completes and leaves approaching to other actions.
 * Within a cycle it deals one random hit once timeUntilDamage has passed and the target is within
 * rangeOfAttack, and it refuses preemption until attackCycle seconds have passed.
 */
using UnityEngine;

public class JENPCAttackTargetAction : JENPCTargetAction
{
    public Globals.AttackType attackType = Globals.AttackType.Melee;
    public float startAttackDistance = 1.0f;
    public float rangeOfAttack = 2.0f;
    public float timeUntilDamage = 1.0f;
    public float attackCycle = 2.0f;

    public float damageDealtMin = 10;
    public float damageDealtMax = 10;

    private float attackTime = 0;

    private bool damageDealt;

    private bool runningAttackSequence;

    public GameObject currentTarget;
    private JENPCBase targetNPC;

    private Vector3 attackGoal = Vector3.zero;

    private JEDamage damage = new JEDamage();

    public override void ActionSet()
    {
        completed = false;
        runningAttackSequence = false;
    }

    public override void ActionRemoved()
    {
    }

    public override bool Completed(JENPCBase npc)
    {
        return completed;
    }

    public override bool Execute(JENPCBase npc)
    {
        if (!runningAttackSequence && targets.size <= 0)
        {
            completed = true;
            return true;
        }

        // Picks targets[0] whenever no cycle is running or the tracked target has dropped out of
        // the list.
        if (!runningAttackSequence || currentTarget == null || !targets.Contains(currentTarget))
        {
            currentTarget = targets[0];
            targetNPC = currentTarget.GetComponent<JENPCBase>();
        }

        float distanceSQR = Vector3.SqrMagnitude(currentTarget.transform.position - npc.gameObject.transform.position);

        if (!runningAttackSequence && distanceSQR <= startAttackDistance * startAttackDistance)
        {
            runningAttackSequence = true;
            damageDealt = false;
            currentTarget = targets[0];
            targetNPC = currentTarget.GetComponent<JENPCBase>();
            attackTime = 0f;
        }
        else if (!runningAttackSequence && distanceSQR > startAttackDistance * startAttackDistance)
        {
            completed = true;
            return true;
        }

        // damageDealt limits each cycle to one hit; the strict range check repeats every frame
        // after the hit is due, so a target out of reach keeps the hit pending until the cycle
        // ends.
        if (!damageDealt && runningAttackSequence && attackTime >= timeUntilDamage && distanceSQR < rangeOfAttack * rangeOfAttack)
        {
            // Damage
            damageDealt = true;
            if (targetNPC != null && targetNPC.hasHealth)
            {
                damage.amount = Random.Range(damageDealtMin, damageDealtMax);
                // A null collider makes parts match by zone, here Torso; DoDamage resets
                // calculatedDamage from amount, so this single JEDamage can be reused for every
                // hit.
                targetNPC.health.DoDamage(damage, null, Globals.HitZones.Torso);
            }
        }

        // Ending a cycle doesn't complete the action; the next Execute starts another cycle if the
        // target is still in start range. Example: timeUntilDamage 1 and attackCycle 2 give one
        // hit near 1 s, then a fresh cycle after 2 s.
        if (runningAttackSequence && attackTime >= attackCycle)
        {
            runningAttackSequence = false;
            damageDealt = false;
        }
        // Time is added after the checks, so the first frame of a cycle sees 0.
        attackTime += Time.deltaTime;

        return false;
    }

    public override void OnGoalReached()
    {
    }

    public override void OnGoalNotReached()
    {
    }

    public override void ReactionInfoUpdated(JENPCBase npc, JEReactionInfo info)
    {
        targets.Clear();
        targets.AddRange(info.targets);
    }

    public override bool RequestChangeAction(JENPCBase npc)
    {
        return !(runningAttackSequence && attackTime < attackCycle);
    }
}
