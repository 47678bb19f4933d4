/*
 * Base for conditions that judge an NPC and expose matched targets in returnInfo.
 */
using UnityEngine;

public class JEReactionInfo
{
    public BetterList<GameObject> targets = new BetterList<GameObject>();
}

public abstract class JEConditionBase :  MonoBehaviour
{
    public JEReactionInfo returnInfo;
    public abstract bool Evaluate(JENPCBase npc);
}
