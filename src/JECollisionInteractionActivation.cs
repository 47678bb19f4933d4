/*
 * Swaps visibility between the sphere and the activate objects: Activate hides the sphere and
 * shows all of them, and DeActivate does the reverse.
 */
using UnityEngine;
using Assets.Scripts.System.Common;

public class JECollisionInteractionActivation : MonoBehaviour
{
    public GameObject[] activate;
    public GameObject sphere;

	public void Activate()
	{
		this.sphere.SetActive(false);
		foreach(GameObject go in activate)
		{			
			go.SetActive(true);
		}
	}
	public void DeActivate()
	{
		this.sphere.SetActive(true);
		foreach(GameObject go in activate)
		{		
			go.SetActive(false);
		}
	}
}
