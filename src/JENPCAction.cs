/*
 * Base for NPC behaviours run by JENPCBase: ActionSet when it becomes current, Execute each frame
 * until Completed is true, then ActionRemoved; RequestChangeAction decides whether a queued
 * reaction may preempt it.
 */
using UnityEngine;

public abstract class JENPCAction : MonoBehaviour
{
    public enum Execution
    {
        Once,
        Continous
    }

    public Execution executionMode;

    protected bool completed;
    public abstract bool RequestChangeAction(JENPCBase npc);

    public abstract void ActionSet();
    public abstract void ActionRemoved();
    
    public abstract bool Completed(JENPCBase npc);
    public abstract bool Execute(JENPCBase npc);
    
    public abstract void ReactionInfoUpdated(JENPCBase npc, JEReactionInfo info);

    public abstract void OnGoalReached();
    public abstract void OnGoalNotReached();
}
