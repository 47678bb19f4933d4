/*
 * Quits the application whenever this component is enabled; in the editor it only logs instead.
 */
using UnityEngine;

public class JEApplicationQuit : MonoBehaviour {

	// Use this for initialization
	void OnEnable () 
    {
        if (Application.isEditor == true)
            Debug.Log("Cannot quit the application (Application is editor).");
        else
        {
            Application.Quit();
        }
	}
}
