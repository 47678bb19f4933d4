using UnityEngine;

/// <summary>
/// Wave goal that never reports completion, because nothing in this class sets completed to true.
/// </summary>
public class JESpawnGoalValidator : JEWaveManager.WaveGoalBehaviour
{
    private bool completed = false;

    public override bool IsComplete { get { return completed; } }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public override void Reset()
    {
    }
}
