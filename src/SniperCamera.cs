using UnityEngine;

/// <summary>
/// An empty component with no behaviour yet.
/// </summary>
public class SniperCamera : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }
}
