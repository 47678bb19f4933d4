/*
 * Evaluates a chain of condition groups for an NPC: each group merges up to two conditions with
 * And or Or, then combines that result with the next group in the chain. Every condition that gets
 * evaluated appends its returnInfo targets to one shared JEReactionInfo passed down the chain, so
 * the caller receives all targets gathered along the way.
 */
using UnityEngine;
using System.Collections.Generic;

public class JEConditionGroup : MonoBehaviour 
{

    // 1
    public JEConditionBase condition1;
    
    // > Combination
    public Globals.OperatorGroup combination;

    // 2
    public JEConditionBase condition2;

    // > combination with group
    public Globals.OperatorGroup combinationWithGroup;

    // Group of the next logical combination.
    public JEConditionGroup combinedWithGroup;

    public bool Evaluate(JENPCBase npc, JEReactionInfo combinedInfo)
    {
        bool evaluated1 = false;
        bool evaluated2 = false;

        // With both conditions set, both are always evaluated, so both add their targets; the
        // operator only decides the verdict.
        if (condition1 != null && condition2 != null)
        {
            evaluated1 = condition1.Evaluate(npc);
            combinedInfo.targets.AddRange(condition1.returnInfo.targets);
            evaluated2 = condition2.Evaluate(npc);
            combinedInfo.targets.AddRange(condition2.returnInfo.targets);
            
            if (combination == Globals.OperatorGroup.And)
            {
                evaluated1 = (evaluated1 && evaluated2);
            }
            else if (combination == Globals.OperatorGroup.Or)
            {
                evaluated1 = (evaluated1 || evaluated2);
            }
        }
        else if (condition1 != null)
        {
            evaluated1 = condition1.Evaluate(npc);
            combinedInfo.targets.AddRange(condition1.returnInfo.targets);
        }
        else if (condition2 != null)
        {
            evaluated1 = condition2.Evaluate(npc);
            combinedInfo.targets.AddRange(condition2.returnInfo.targets);
        }

        // The next group is short-circuited: with Or it runs only if this group failed, with And
        // only if this group passed, and a skipped group adds no targets. Example: this group true
        // with Or returns true without touching the chain.
        if (combinedWithGroup != null)
        {
            bool evaluatedS = false;
            if (combinationWithGroup == Globals.OperatorGroup.Or && !evaluated1)
            {
                evaluatedS = combinedWithGroup.Evaluate(npc, combinedInfo);
            }


            if (combinationWithGroup == Globals.OperatorGroup.And)
            {
                if (evaluated1)
                {
                    evaluatedS = combinedWithGroup.Evaluate(npc, combinedInfo);
                }
            }

            if (combinationWithGroup == Globals.OperatorGroup.And)
            {
                return (evaluated1 && evaluatedS);
            }
            else
            {
                return (evaluated1 || evaluatedS);
            }
        }
        // With neither condition set and no chained group, the result is false.
        return evaluated1;
    }
}
