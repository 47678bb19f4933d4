/*
 * On Awake, puts every Rigidbody on this object and its children to sleep, inactive ones included.
 */
using Holoville.HOTween;
using UnityEngine;

public class StartAllChildrenSleeping : MonoBehaviour
{

    // Use this for initialization
    void Awake ()
    {
	    foreach (Rigidbody c in gameObject.GetComponentsInChildren<Rigidbody>(true))
	    {
	        c.Sleep();
	    }
	}
}
