using UnityEngine;

/// <summary>
/// Describes a blocked area by marker objects: single points, lines from pairs, or an area bounded
/// by corners.
/// </summary>
public class PlacementByObjects : MonoBehaviour
{

    public enum PlacementForm
    {
        SinglePoints,
        Line,
        Square
    }
    /// <summary>
    /// The object that the building will be placed on.
    /// </summary>
    public GameObject[] positions = new GameObject[4];

    [HideInInspector]
    public Globals.BlockAreaType areaType;

    public ActionBase.AttackLocation.RequireAttackType attackType;
    /// <summary>
    /// If this is false then each position will be lined together and the area inside will be blocked off.
    /// </summary>
    public bool singleLocations;
    /// <summary>
    /// Line will treat every two points given as start and end points and draw a line of spaceholders for 
    /// each of those two points. 
    /// For example you make five objects and all five are marked as start and end points, then it will
    /// treat objects one and two as start and end point, Entity three and four will be the next line,
    /// so only making a multiple of two objects is advised, if you make five itll treat the fifth as
    /// a single location object and draw a single line where it is.
    /// </summary>
    public bool line;
    public float[] height;
    public bool insideOnly = true;

    // Use this for initialization
    void Start()
    {
        // Only checked when neither singleLocations nor line is set: the count must be 1, 2 or 4,
        // otherwise Start throws.
        if (!singleLocations && !line && positions.Length != 1 && positions.Length != 4 && positions.Length != 2)
        {
            throw new UnityException("You must have either 4 corners, 2 points for a line or one point in the placement by object(s) script!");
        }

    }

    /// <summary>
    /// Returns marker world positions in array order; an unassigned entry throws, because every
    /// slot is read.
    /// </summary>
    public Vector3[] GetPositions()
    {
        Vector3[] vecs = new Vector3[positions.Length];
        for (int index = 0; index < vecs.Length; index++)
        {
            vecs[index] = positions[index].transform.position;
        }
        return vecs;
    }
}
