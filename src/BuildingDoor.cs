/*
 * Turns a door set up in the scene into a POIDoor on the building's BuildingActions, snapping the
 * outside location to a grid center and passing on the door transforms, clip, effect and opening
 * speed.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingDoor : MonoBehaviour {

    public AnimationClip openClip;

    public GameObject door;

    public List<GameObject> walkToLocation;

    public GameObject outSideDoorLocation;

    public Transform enterDoor;
    public Transform closedDoor;
    public Transform exitDoor;

    public GameObject effect;

    Vector3 poiPosition;
    public float openingSpeed = 1.0f;

    public Vector3 POIPosition
    {
        get { return poiPosition; }
    }

	void  Start () {
	
	}

    public void CalculatePOIPositions(GameObject buildingActionsHolder)
    {
        // Stored before the BuildingActions check, so POIPosition is set even when no
        // BuildingActions is found.
        poiPosition = TileSelector.SnapPositionToGridCenter(outSideDoorLocation.transform.position);

        BuildingActions bActions = buildingActionsHolder.GetComponent<BuildingActions>();
        if (bActions != null)
        {
            POIDoor tempPOI = new POIDoor(bActions, poiPosition, Globals.POIType.Door);
            // The first walk-to target is the reference position, so walkToLocation must not be
            // empty.
            tempPOI.ReferencePosition = walkToLocation[0].transform.position;
            tempPOI.poiEffects.Add(effect);
            tempPOI.Door = door;
            tempPOI.enterDoor = enterDoor;
            tempPOI.closedDoor = closedDoor;
            tempPOI.exitDoor = exitDoor;
            tempPOI.openingSpeed = openingSpeed;
            tempPOI.enterClip = openClip;
            bActions.poiLocations.Add(tempPOI);
        }
    }


	// Update is called once per frame
	void Update () {
	
	}
}
