/*
 * Finds the nearest object of the configured target types on the grid and hands it to a follow
 * action, which then does the moving and decides completion. A target is kept until GridManager
 * reports its removal or the action is set again; after that, the next run searches anew.
 * Searching and following happen on separate runs: the run that finds a target only passes it on.
 */
using UnityEngine;
using System.Collections.Generic;

public class JENPCFindTargetAction : JENPCAction
{
    public JENPCFollowTargetAction followTarget;

    public List<Globals.TargetGroup> targetGroup = new List<Globals.TargetGroup>();
    
    private int targetTypesCombined;

    private bool initialized;
    private BetterList<GridManager.SphereObject> targets = new BetterList<GridManager.SphereObject>();
    
    private GridManager.SphereObject currentTarget;

    public List<GridManager.SphereObject> currentTargets = new List<GridManager.SphereObject>();

    private Vector3 targetGoal = Vector3.zero;

    private bool goalSet;

    private JEReactionInfo info = new JEReactionInfo();

    public override void OnGoalReached()
    {
        followTarget.OnGoalReached();
    }

    public override void OnGoalNotReached()
    {
        followTarget.OnGoalNotReached();
    }

    /// <summary>
    /// Handler for OnRemoval and reset step; it unsubscribes so a stale object can't clear a later
    /// target, and does nothing when no target is held.
    /// </summary>
    public void TargetRemoved()
    {
        if (currentTarget == null)
        {
            return;
        }
        currentTarget.OnRemoval -= TargetRemoved;
        currentTarget = null;
    }

    public override bool Execute(JENPCBase npc)
    {
        if (!initialized)
        {
            Init();
        }

        if (currentTarget == null)
        {
            targets = new BetterList<GridManager.SphereObject>();
            GridManager.BetterTargets(targetTypesCombined, targets);
            int nbr = 0;
            // Each nearer target lowers the best distance and goes first.
            float distanceSQR = float.MaxValue;
            currentTargets.Clear();
            foreach (GridManager.SphereObject o in targets)
            {
                if (o.gameObject == npc.gameObject)
                {
                    continue;
                }
                // Example: distances 5, 3, 4, 1 in scan order give currentTargets [1, 3, 5]; 4 is
                // skipped, and on a tie the later object goes first.
                if (Vector3.SqrMagnitude(npc.gameObject.transform.position - o.gameObject.transform.position) <= distanceSQR)
                {
                    distanceSQR = Vector3.SqrMagnitude(npc.gameObject.transform.position - o.gameObject.transform.position);
                    currentTargets.Insert(0, o);
                    nbr++;
                }
            }

            // With no target other than itself, it looks again on the next run.
            if (currentTargets.Count == 0)
            {
                return false;
            }
            currentTarget = currentTargets[0];
            currentTarget.OnRemoval += TargetRemoved;
            // info is reused and refilled only when the chosen target differs from the one it
            // already holds.
            if (info.targets.size <= 0 || info.targets[0].gameObject != currentTarget.gameObject)
            {
                info.targets.Clear();
                info.targets.Add(currentTarget.gameObject);
            }
            followTarget.ReactionInfoUpdated(npc, info);
        }
        else
        {
            // Once a target is held, each run delegates to followTarget, and Completed reports the
            // follow action's completion.
            return followTarget.Execute(npc);
        }
        return false;
    }

    private void Init()
    {
        List<Globals.TargetType> types = new List<Globals.TargetType>();
        foreach (Globals.TargetGroup group in targetGroup)
        {
            types.Add(group.targetType);
        }
        // Target types are folded into a bit mask once for grid queries, so later edits to
        // targetGroup have no effect.
        targetTypesCombined = Globals.SetupBits(types.ToArray());
        initialized = true;
    }

    public override bool Completed(JENPCBase npc)
    {
        return followTarget.Completed(npc);
    }

    public override void ActionSet()
    {
        // Drops any held target so each activation searches again.
        TargetRemoved();
        
        followTarget.ActionSet();
    }

    public override void ActionRemoved()
    {
        followTarget.ActionRemoved();
    }

    /// <summary>
    /// Ignores condition targets; targets come only from its own grid search.
    /// </summary>
    public override void ReactionInfoUpdated(JENPCBase npc, JEReactionInfo info)
    {
    }

    public override bool RequestChangeAction(JENPCBase npc)
    {
        return true;
    }
}
