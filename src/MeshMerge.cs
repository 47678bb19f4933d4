/*
 * Requires a mesh filter and mesh renderer on its object; Start does nothing.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class MeshMerge : MonoBehaviour
{
	
	void Start ()
    {
	}
	
	
}
