using UnityEngine;

/// <summary>
/// The object that holds a level's challenges (JELevelData.challenges points to it).
/// </summary>
public class JEChallangeManager : MonoBehaviour
{
}
