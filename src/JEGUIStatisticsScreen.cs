using System;
using UnityEngine;

/// <summary>
/// Statistics screen. A Group names a kind of kill: target type, exact type and death type, where
/// None in the last two stands for any.
/// </summary>
public class JEGUIStatisticsScreen : MonoBehaviour
{
    [Serializable]
    public class Group : GlobalStatistics.BasicDescriptor
    {
    }
}
