/*
 * Loads the first scene in the build whenever this component is enabled.
 */
using UnityEngine;

public class JECloudDataWriter : MonoBehaviour
{
	void OnEnable()
	{
		Application.LoadLevel(0);
	}

	void OnDisable()
	{
	}
}
