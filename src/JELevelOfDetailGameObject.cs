/*
 * Component with empty Start and Update, so attaching it does nothing.
 */
using UnityEngine;

public class JELevelOfDetailGameObject : MonoBehaviour
{
	void Start ()
	{
	
	}
	
	void Update () 
	{
     
    }
}
