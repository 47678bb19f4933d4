/*
 * Hands the XP thresholds to GlobalStatistics in Awake and refuses an empty array.
 */
using UnityEngine;

public class JEXPLevels : MonoBehaviour {
    
    public int[] levelXpAmounts = new int[] { 100, 250, 500, 1000, 2500, 5000, 10000, 15000, 25000, 50000, 100000, 250000, 500000, 750000, 10000000 };

    void Awake()
    {
        if (levelXpAmounts.Length <= 0)
            throw new UnityException("Must set at least one level of xp " + name);

        // The array is shared by reference, so later edits to this field are seen through
        // GlobalStatistics.
        GlobalStatistics.levelShifts = levelXpAmounts;

        Debug.Log("XP Levels have been setup");
    }
}
