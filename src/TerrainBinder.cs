/*
 * Registers its object with Globals on Awake and on inspector edits, also in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TerrainBinder : MonoBehaviour
{
	int terrainLayer;
	void Awake () 
	{
		Globals.RegisterTerrain(gameObject);
	}
	void OnValidate()
	{
		Globals.RegisterTerrain(gameObject);
	}
}
