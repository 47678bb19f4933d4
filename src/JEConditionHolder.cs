/*
 * Pairs a condition chain with the reaction to queue when it passes, clearing gathered targets
 * before each evaluation.
 */
using UnityEngine;

public class JEConditionHolder : MonoBehaviour 
{
    public JEConditionGroup group;
    public JENPCAction reaction;

    public JEReactionInfo combinedInfo = new JEReactionInfo();

    public bool Evaluate(JENPCBase npc)
    {
        combinedInfo.targets.Clear();
        return group.Evaluate(npc, combinedInfo);
    }
}
