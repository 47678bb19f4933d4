using UnityEngine;
using Assets.Scripts.System.Security;
using Assets.Scripts.System.Common;

/// <summary>
/// Holds no state or behaviour; Start and Update do nothing.
/// </summary>
public class JEChallangeStatistics : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}


	// Update is called once per frame
	void Update () {
	
	}


}
