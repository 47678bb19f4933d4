using UnityEngine;

/// <summary>
/// Has no behaviour yet.
/// </summary>
public class FSMTakingDamageState : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
}
