/*
 * Switches a building part between its intact and destroyed looks by activating one list of
 * objects and deactivating the other.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingPart : MonoBehaviour {

    public List<GameObject> intact;
    public List<GameObject> destroyed;

    public void SetBuildingStatus(bool alive)
    {
        // Null entries are skipped; alive true shows intact and hides destroyed, false the
        // reverse.
        for (int i = 0; i < intact.Count; i++)
        {
            if (intact[i] != null)
            {
                intact[i].SetActive(alive);
            }
        }
        for (int i = 0; i < destroyed.Count; i++)
        {
            if (destroyed[i] != null)
            {
                destroyed[i].SetActive(!alive);
            }
        }
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
