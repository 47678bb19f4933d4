/*
 * Registers once in GlobalStatistics.levelChanged at Awake. Trigger fires onLevelReached only when
 * the reached level equals level and a trigger is assigned.
 */
using UnityEngine;
using Assets.Scripts.System.Common;

public class JEOnLevelChange : MonoBehaviour 
{
    public int level;
    public OnTriggerInteraction onLevelReached;
    void Awake()
    {
        if (!GlobalStatistics.levelChanged.Contains(this))
        {
            GlobalStatistics.levelChanged.Add(this);
        }
    }

    public void Trigger(int reachedlevel)
    {
        if (level == reachedlevel && onLevelReached != null)
        {
            onLevelReached.Trigger();
        }
    }
}
