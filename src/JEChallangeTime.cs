using UnityEngine;

public class JEChallangeTime : Assets.Scripts.System.Common.JEChallange
{
    public float levelCompletionTime;

    public override void ValidateRequirement()
    {
        // Completes when the level is completed at or under the limit (completionTime stays 0
        // until then); a time exactly equal to the limit counts as completed.
        if (GlobalStatistics.CurrentLevel.completionTime > 0 && GlobalStatistics.CurrentLevel.completionTime <= this.levelCompletionTime)
        {
            this.completed = true;
        }
    }
}
