using UnityEngine;

/// <summary>
/// Placement for walls, which also records each wall on its GridObjectWall.
/// </summary>
public class BuildingWallPlacement : PlacementBase {

    GridObjectWall gridWall;

    public bool wall_X_Aligned = true;

    // Use this for initialization
    void Start () {

        // Filled before Place is called, since placing may use the doors.
        poiDoors = GetComponentsInChildren<BuildingDoor>();
        gridWall = GetComponent<GridObjectWall>();

        if (placeOnStartUp)
        {
            Place();
        }
    }

    public override void UseBlockedLocationsAndPlace()
    {
        BuildingWall wall = new BuildingWall();
        // A copy, taken before BlockAndPlaceWall clears locationsToBlock.
        wall.locations.AddRange(locationsToBlock);
        ObjectPlacer.BlockAndPlaceWall(gameObject, locationsToBlock, attackLocations, attackType, height);
        wall.identifier = gameObject;
        gridWall.Walls.Add(wall);
    }
	
	// Update is called once per frame
	void Update () {
	
	}
}
