/*
 * Counts objects of the configured target types within distance of the NPC and compares the count
 * with nbrTargets using op. A full grid scan runs only every reEvaluateTime seconds; in between,
 * the cached verdict and the last targets stay in place, and the countdown advances only when
 * Evaluate is called. Removal of any counted target forces a new scan on the next call.
 */
using UnityEngine;
using System.Collections.Generic;

public class JENPCTargetDistanceCondition : JEConditionBase
{
    public float reEvaluateTime = 1.0f;
    private float timeUntilEval;

    public Globals.OperatorSize op = Globals.OperatorSize.Larger;
    public int nbrTargets = 1;

    public float distance = 5;

    public bool useNPCTargets = true;

    public List<Globals.TargetGroup> targetGroup = new List<Globals.TargetGroup>();
    private int targetTypesCombined;

    private BetterList<GridManager.SphereObject> targets = new BetterList<GridManager.SphereObject>();

    private bool initialized = false;

    private bool lastReturnValue;

    /// <summary>
    /// Zeroes the timer and unsubscribes from every object in the last scan, including ones never
    /// subscribed, for which delegate removal does nothing.
    /// </summary>
    public void TargetRemoved()
    {
        timeUntilEval = 0f;
        foreach(GridManager.SphereObject sphere in targets)
        {
            sphere.OnRemoval -= TargetRemoved;
        }
    }

    public override bool Evaluate(JENPCBase npc)
    {
        if(!initialized)
        {
            timeUntilEval = 0;
            List<Globals.TargetType> types = new List<Globals.TargetType>();
            foreach(Globals.TargetGroup group in targetGroup)
            {
                types.Add(group.targetType);
            }
            targetTypesCombined = Globals.SetupBits(types.ToArray());
            initialized = true;
            // returnInfo stays null until the first Evaluate.
            returnInfo = new JEReactionInfo();
        }

        if(timeUntilEval <= 0)
        {
            TargetRemoved(); // Resetting subscriptions to removals

            timeUntilEval = reEvaluateTime;
            targets = new BetterList<GridManager.SphereObject>();
            GridManager.BetterTargets(targetTypesCombined, targets);
            returnInfo.targets.Clear();
            int nbr = 0;
            float distanceSQR = distance*distance;
            foreach (GridManager.SphereObject o in targets)
            {
                if(o.gameObject == npc.gameObject)
                {
                    continue;
                }
                if (Vector3.SqrMagnitude(npc.gameObject.transform.position - o.gameObject.transform.position) <= distanceSQR)
                {
                    o.OnRemoval+= TargetRemoved;
                    returnInfo.targets.Add(o.gameObject);
                    nbr++;
                }
                // These checks can stop the scan early and leave returnInfo with only the objects
                // found so far. Larger needs strictly more than nbrTargets: with 1, a second
                // object in range returns true, while a single one falls through to false.
                if (op == Globals.OperatorSize.Smaller && nbr >= nbrTargets)
                {
                    lastReturnValue = false;
                    return false;
                }
                else if (op == Globals.OperatorSize.Larger && nbr > nbrTargets)
                {
                    lastReturnValue = true;
                    return true;
                }
                else if (op == Globals.OperatorSize.Equal && nbr > nbrTargets)
                {
                    lastReturnValue = false;
                    return false;
                }
            }
            // Equal and a passing Smaller settle only after a full scan; Smaller fails as soon as
            // the count reaches nbrTargets.
            if (op == Globals.OperatorSize.Equal && nbr == nbrTargets)
            {
                lastReturnValue = true;
                return true;
            }
            else if (op == Globals.OperatorSize.Smaller && nbr < nbrTargets)
            {
                lastReturnValue = true;
                return true;
            }
        }
        else
        {
            // Time.deltaTime is subtracted per call, so a condition in a group skipped by
            // short-circuiting pauses its countdown.
            timeUntilEval -= Time.deltaTime;
            return lastReturnValue;
        }

        lastReturnValue = false;
        return false;
    }
}
