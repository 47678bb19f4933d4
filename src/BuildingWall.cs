/*
 * Holds the squares one wall blocks, its owning object and its height.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingWall  {

    public List<Vector3> locations = new List<Vector3>();
    public GameObject identifier;
    public float height;
}
