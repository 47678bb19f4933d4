/*
 * Base for actions that act on a targets list filled from reaction info.
 */
using UnityEngine;

public abstract class JENPCTargetAction : JENPCAction
{
    public BetterList<GameObject> targets = new BetterList<GameObject>();
    public bool useConditionTargets = true;
}
