/*
 * Holds one shared static flag; its Unity callbacks do nothing.
 */
using System.Runtime.Serialization.Formatters;
using UnityEngine;

public class GUIManager : MonoBehaviour {
	
	public static bool Active;
	
	void Start () {
		
		
		
	}
	
	void Update () {
		
	}
	
	void LateUpdate ()
	{
		
	}
}
