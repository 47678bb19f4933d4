/*
 * Gathers every JERandomMaterialChild on this object and below it, and on each enable gives all of
 * them the material at one shared random index, so their looks stay matched.
 */
using UnityEngine;
using System.Collections.Generic;

public class JERandomMaterialHead : MonoBehaviour {

    public List<JERandomMaterialChild> randomMaterials = new List<JERandomMaterialChild>();

    void Awake() {

        randomMaterials.AddRange(gameObject.GetComponentsInChildren<JERandomMaterialChild>());
    }

    void Start() {

        // Test for equal amount of materials
        int amount = -1;
        // Only warns when children hold different material counts; OnEnable still runs afterwards.
        foreach (JERandomMaterialChild child in randomMaterials) {
            if (amount < 0) {
                amount = child.materialsForRenderer.Count;
            } else {
                if (amount != child.materialsForRenderer.Count) {
                    Debug.LogWarning("Cannot use random material on " + gameObject.name + " number of materials in children do not match");
                }
            }
        }
    }
    
    void OnEnable() {
        if (randomMaterials == null || randomMaterials.Count <= 0)
            return;

        // The index range comes from the first child: with 3 materials, Random.Range returns 0, 1
        // or 2, since the upper bound is exclusive for ints.
        int randomMaterial = Random.Range(0, randomMaterials[0].materialsForRenderer.Count);
        foreach (JERandomMaterialChild child in randomMaterials) {
            if (child.renderer != null) {
                child.renderer.material = child.materialsForRenderer[randomMaterial];
            }
        }
    }
}
