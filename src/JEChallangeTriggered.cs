using Assets.Scripts.System.Common;
using UnityEngine;

/// <summary>
/// Holds no state or behaviour; Start and Update do nothing.
/// </summary>
public class JEChallangeTriggered : MonoBehaviour
{
    // Use this for initialization
    void Start ()
    {
	    	
	}

    // Update is called once per frame
    void Update()
    {
	}
}
