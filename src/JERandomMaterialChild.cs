/*
 * Holds one renderer and its candidate materials for JERandomMaterialHead to choose from.
 */
using UnityEngine;
using System.Collections.Generic;

public class JERandomMaterialChild : MonoBehaviour {

    public Renderer renderer = null;

    public List<Material> materialsForRenderer = new List<Material>();

    // Use this for initialization
    void Awake () {

        renderer = gameObject.GetComponent<MeshRenderer>();

        // Falls back to a skinned renderer; if neither is found it stays null, and the head then
        // skips it.
        if (renderer == null) {
            renderer = gameObject.GetComponent<SkinnedMeshRenderer>();       
        }
    }
}
