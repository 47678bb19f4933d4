using UnityEngine;

/// <summary>
/// Carries only inherited amounts and has no behaviour of its own.
/// </summary>
public class EconomyPrice : EconomyModifier
{


	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
