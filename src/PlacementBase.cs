/*
 * Works out which grid squares a building occupies and registers them with ObjectPlacer,
 * optionally when the scene starts. Place first settles on a position. If alignToObjectCenter is
 * set, the building is shifted so that object sits on a grid-square center; otherwise the
 * building's own position is snapped; an explicit usePosition replaces either result. Squares then
 * come from any PlacementByObjects components through JEGridAreaCalculator, or else from
 * buildingSize and rotation through ObjectPlacer. When the result is placeable or forced, listed
 * scripts are enabled, door squares are left unblocked and UseBlockedLocationsAndPlace hands
 * everything over.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Common;

public class PlacementBase : MonoBehaviour {

	public bool alignPlacementToGrid = true;
	public GameObject alignToObjectCenter;

	public Vector2 buildingSize;
	
	public List<Vector3> attackLocations = new List<Vector3>();
	public List<ActionBase.AttackLocation.RequireAttackType> attackType = new List<ActionBase.AttackLocation.RequireAttackType>();

	/// <summary>
	/// Copy of the inspector attackLocations, taken on the first object-driven Place; later calls
	/// restore attackLocations from it so each call starts from the same list rather than what the
	/// previous call left.
	/// </summary>
	protected List<Vector3> savedAttackLocations;

	public List<MonoBehaviour> scriptsToActivate = new List<MonoBehaviour>();
	public bool placeOnStartUp = true;

	public bool rotated;
	public float height = 10;

	public bool forcePlacement = true;

	public bool validateAttackSquares;
	public bool destructable;

	/// <summary>
	/// Refilled by every Place call, then trimmed of door squares before being passed to
	/// ObjectPlacer.
	/// </summary>
	protected List<Vector3> locationsToBlock = new List<Vector3>();
    protected BuildingDoor[] poiDoors;

    // Use this for initialization
    void Start () 
    {
        if (placeOnStartUp)
            Place(false);

    }

    /// <summary>
    /// Virtual so derived placements can change how the collected lists are consumed; Place calls
    /// it as its last step.
    /// </summary>
    public virtual void UseBlockedLocationsAndPlace()
    {
        

        ObjectPlacer.BlockAndPlaceBuilding(gameObject, locationsToBlock, attackLocations, attackType, height);
    }

    public bool Place(bool requireLight = false, Vector3? usePosition = null)
    {
        // Passing true includes doors on inactive children.
        poiDoors = GetComponentsInChildren<BuildingDoor>(true);
        Vector3 snappedPosition;

        Vector3 usePos = transform.position;

        if (alignPlacementToGrid)
        {
            if (alignToObjectCenter != null)
            {
                // This offset moves the reference object onto its square center, and the whole
                // building is moved by it, so the building's own pivot need not lie on a center.
                Vector3 diff = TileSelector.SnapPositionToGridCenter(alignToObjectCenter.transform.position) - alignToObjectCenter.transform.position;
                usePos += diff;
            }
            else
            {
                usePos = TileSelector.SnapPositionToGridCenter(usePos);
            }
        }

        // An explicit position is used as given and is not snapped.
        if (usePosition != null)
        {
            usePos = usePosition.Value;
        }

        List<PlacementByObjects> placements = new List<PlacementByObjects>(transform.GetComponents<PlacementByObjects>());
        bool placeable = true;

        

        if (placements.Count > 0)
        {
            List<Vector3> requiredLocations = new List<Vector3>();

            // Cleared so squares from an earlier Place call do not linger.
            locationsToBlock.Clear();
            if (savedAttackLocations == null)
            {
                savedAttackLocations = new List<Vector3>();
                savedAttackLocations.AddRange(attackLocations);
            }
            else
            {
                attackLocations.Clear();
                attackLocations.AddRange(savedAttackLocations);
            }

            JEGridAreaCalculator.CreateLocationsFromPlacements(placements, requireLight, locationsToBlock, attackLocations, attackType, requiredLocations, validateAttackSquares);
            // Placement counts as valid only when the calculator leaves no required locations.
            placeable = requiredLocations.Count == 0;

        }
        else
        {
            placeable = ObjectPlacer.CalculateLocationsToBlock(locationsToBlock, attackLocations, usePos, buildingSize, rotated, requireLight, out snappedPosition);
        }

        // forcePlacement defaults to true, so an invalid spot is still placed and the method still
        // returns true.
        if (placeable || forcePlacement)
        {
            for (int index = 0; index < scriptsToActivate.Count; index++)
            {
                // The GameObject is activated first because an enabled component on an inactive
                // object does not run.
                if (!scriptsToActivate[index].gameObject.activeSelf)
                    scriptsToActivate[index].gameObject.SetActive(true);
                scriptsToActivate[index].enabled = true;
            }
            GridManager.TileSelector.ClearSelected();

            if (poiDoors != null && poiDoors.Length > 0)
            {

                for (int doorIndex = 0; doorIndex < poiDoors.Length; doorIndex++)
                {
                    poiDoors[doorIndex].CalculatePOIPositions(this.gameObject);

                    // Walking backwards keeps RemoveAt from skipping the entry that slides into
                    // the removed slot; leaving the door's square unblocked keeps it reachable.
                    for (int index = locationsToBlock.Count - 1; index >= 0; index--)
                    {
                        if (GridManager.AreLocationsOnSameGridSquare(locationsToBlock[index], poiDoors[doorIndex].POIPosition))
                        {
                            locationsToBlock.RemoveAt(index);
                        }
                    }
                }

            }

            UseBlockedLocationsAndPlace();
            return true;
        }

        // Nothing has been enabled or blocked on this path.
        return false;
    }

    // Update is called once per frame
    void Update () 
    {
    
    }

}
