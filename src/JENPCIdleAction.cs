/*
 * Holds the NPC still and, once per activation, rolls against idleProbability percent to idle for
 * a random time between minIdleTime and maxIdleTime; a failed roll completes it at once.
 */
using UnityEngine;

public class JENPCIdleAction : JENPCAction 
{
    [Range(0, 100)]
    public float idleProbability = 50f;
    public float minIdleTime;
    public float maxIdleTime = 5.0f;

    private float cTimer;
    private bool started;
    private bool initalized;

    public override bool Completed(JENPCBase npc)
    {
        return completed;
    }

    public override bool Execute(JENPCBase npc)
    {
        // Stops movement on the first run after each ActionSet.
        if (!initalized)
        {
            npc.movementSystem.SetGoal(npc.transform.position);
            initalized = true;
        }

        // The countdown comes before the roll, so the frame that starts idling doesn't count down.
        if (started)
        {
            cTimer -= Time.deltaTime;
            if (cTimer <= 0)
            {
                completed = true;
                started = false;
                return true;
            }
        }
        if (!started)
        {
            // Example: at 50 it idles when the roll is at most 0.5; at 100 it always idles.
            if (idleProbability/100.0f - UnityEngine.Random.Range(0, 1f) >= 0)
            {
                started = true;
                cTimer = UnityEngine.Random.Range(minIdleTime, maxIdleTime);
            }
            else
            {
                completed = true;
                return true;
            }
        }
        return false;
    }

    public override void OnGoalReached()
    {
    }

    public override void OnGoalNotReached()
    {
    }
    /// <summary>
    /// Clearing initalized makes each activation stop movement again.
    /// </summary>
    public override void ActionSet()
    {
        initalized = false;
        started = false;
        completed = false;
    }

    public override void ActionRemoved()
    {
    }

    public override void ReactionInfoUpdated(JENPCBase npc, JEReactionInfo info)
    {
    }

    public override bool RequestChangeAction(JENPCBase npc)
    {
        return true;
    }
}
