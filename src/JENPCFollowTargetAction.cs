/*
 * Moves the NPC toward the first of its targets, optionally to a random point near it, and issues
 * a new goal only when the target drifts more than reTargetDistance from the last goal. It
 * completes when targets run out, when the NPC comes within acceptanceDistance unless neverStop is
 * set, or when the movement system reports the goal reached or failed.
 */
using UnityEngine;
using System.Collections.Generic;

public class JENPCFollowTargetAction : JENPCTargetAction
{
    // Distance to stop following.
    public float acceptanceDistance = 0.1f;
    public float reTargetDistance= 2f;

    public bool neverStop;

    public float randomDistanceFromTarget = 0.0f;

    private Vector3 followGoal = Vector3.zero;

    private bool goalSet;

    public override void ActionSet()
    {
        completed = false;
        goalSet = false;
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
        if (targets.size <= 0)
        {
            completed = true;
            return true;
        }

        float distanceSQR = Vector3.SqrMagnitude(followGoal - targets[0].transform.position);
        // Example: reTargetDistance 2 compares the squared drift with 4, so a target 1.5 from the
        // goal keeps it and one 2.5 away gets a new goal; with no goal set, one is always issued.
        if (!goalSet || distanceSQR > reTargetDistance * reTargetDistance)
        {
            Vector3 goal = targets[0].transform.position;
            if (randomDistanceFromTarget > Globals.EPSILON)
            {
                // The offset lies on the XZ plane, at most randomDistanceFromTarget from the
                // target.
                float distance = UnityEngine.Random.RandomRange(0.0f, randomDistanceFromTarget);
                Vector2 p = UnityEngine.Random.insideUnitCircle * distance;
                goal += new Vector3(p.x, 0, p.y);
            }
            followGoal = goal;
            goalSet = true;
            completed = false;
            npc.movementSystem.SetGoal(followGoal);
        }
        else if (!neverStop && Vector3.SqrMagnitude(npc.transform.position - targets[0].transform.position) < acceptanceDistance * acceptanceDistance)
        {
            goalSet = false;
            completed = true;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Movement events complete the action even when neverStop is set.
    /// </summary>
    public override void OnGoalReached()
    {
        goalSet = false;
        completed = true;
    }

    public override void OnGoalNotReached()
    {
        goalSet = false;
        completed = true;
    }

    public override void ReactionInfoUpdated(JENPCBase npc, JEReactionInfo info)
    {
        targets.Clear();
        targets.AddRange(info.targets);
    }

    public override bool RequestChangeAction(JENPCBase npc)
    {
        return true;
    }
}
