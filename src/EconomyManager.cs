/*
 * Holds the three resource totals in one instance reached through the static Manager, which Awake
 * sets; the static methods need that instance awake.
 */
using UnityEngine;

public class EconomyManager : MonoBehaviour
{

    public string[] resourceTypes = new string[]{
        "Motivation",
        "People",
        "Energy"
    };

    public int[] resourceAmount = new int[]{
        100
        , 1
        , 0
    };

    public static EconomyManager Manager;

    void Awake()
    {
        Manager = this;
    }

    /// <summary>
    /// Non-positive amounts return false and change nothing, and Deduct only subtracts when the
    /// whole amount is available.
    /// </summary>
    public static bool Afford(int type, int amount)
    {
        if (amount > 0 && Manager.resourceAmount[type] >= amount)
            return true;

        return false;
    }
    public static bool Add(int type, int amount)
    {
        if (amount > 0)
        {
            Manager.resourceAmount[type] += amount;
            return true;
        }
        return false;
    }

    public static bool Deduct(int type, int amount)
    {
        if (amount > 0 && Manager.resourceAmount[type] >= amount)
        {
            Manager.resourceAmount[type] -= amount;
            return true;
        }
        return false;
    }

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
