using UnityEngine;

public class JEChallangeTime : Assets.Scripts.System.Common.JEChallange
{
    public float levelCompletionTime;

    public override void ValidateRequirement()
    {
        // Completes when the level time is at or under the limit; a time exactly equal to the
        // limit counts as completed.
        if (GlobalStatistics.CurrentLevel.completionTime <= this.levelCompletionTime)
        {
            this.completed = true;
        }
    }
}
