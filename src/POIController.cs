using Assets.Scripts.Base;
using UnityEngine;

/// <summary>
/// Public POILocation
/// </summary>
public class POIController
{
    /// <summary>
    /// Drives one walker through a point-of-interest visit in the order EnRoute, Using, Complete,
    /// then NotStarted.
    /// </summary>
    public POIController(WalkBase wbase)
    {
        owner = wbase;
    }

    public Globals.POIStatus POIStatus
    {
        get { return poiStatus; }
    }

    /// <summary>
    /// Set Point of interest (house with locations inside)
    /// </summary>
    /// <param name="loc"></param>
    public void SetPOITarget(ActionBase.POILocation loc)
    {
        if(loc == null && location != null)
        {
            location.User = null;
            location.NeedsUpdate();
        }

        location = loc;

        if(location != null)
        {
            location.ClearUpdate();
        }

        poiStatus = Globals.POIStatus.EnRoute;

        enRouteStarted = true;
    }

    /// <summary>
    /// Update the point of interest state
    /// </summary>
    /// <param name="walkingSpeed"></param>
    /// <param name="walkAnimation"></param>
    /// <returns></returns>
    public bool UpdatePOI(float walkingSpeed, string walkAnimation)
    {
        if (location != null)
        {
            switch(poiStatus)
            {
                case Globals.POIStatus.EnRoute: //walk to location
                    walkInside = true;
                    EnRoute();
                    break;
                case Globals.POIStatus.Using: //Walk in house, idle state, walk out house.
                    WalkingInsideHouse(walkingSpeed, walkAnimation);
                    break;
                case Globals.POIStatus.Complete://Get new path
                    location.User = null;
                    location = null;
                    poiStatus = Globals.POIStatus.NotStarted;
                    break;
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Walking to a location
    /// </summary>
    public void EnRoute()
    {
        //Only check midpoints when we are walking..
        if (!owner.IsWalking || enRouteStarted)
        {
            enRouteStarted = false;
            if (GridManager.AreLocationsOnSameGridSquare(owner.transform.position, location.Position))
            {
                if (!location.InUse)
                {
                    location.User = owner.gameObject;
                    poiStatus = Globals.POIStatus.Using;
                }
                else
                {
                    // When the location is occupied, the walker turns randomly and walks 1 grid
                    // cell away before trying again, because Random.Range with integers excludes
                    // the upper bound of 2.
                    FindNewPath(true, 2);
                }
            }
        }
    }

    /// <summary>
    /// Three phases: walk in to ReferencePosition, wait until Inside reports true, then after Exit
    /// walk back to Position and rejoin the grid.
    /// </summary>
    private void WalkingInsideHouse(float walkingSpeed, string animationName)
    {
        //Move inside
        if (walkInside)
        {
            isInside = false;

            owner.transform.LookAt(location.ReferencePosition);

            if (location.Enter(owner.GetComponent<Animation>()))
            {
                //For onetime events just call this function. Looping wont be needed.
                owner.GetComponent<Animation>().CrossFade(animationName, 0.1f);
                // The walk in ends when the remaining distance falls below EPSILON.
                if (WalkBase.WalkInsidePOI(owner.gameObject.transform, walkingSpeed, location.ReferencePosition) < Globals.EPSILON)
                {
                    walkInside = false;
                }
            }
        }
        //On Idle state, check if we are inside the house yet, if so, resume to exit
        else if (!isInside)
        {
            if (location.Inside(null))
            {
                isInside = true;
            }
        }
        else if (location.Exit(null))
        {
            if (WalkBase.WalkInsidePOI(owner.gameObject.transform, walkingSpeed, location.Position) < Globals.EPSILON)
            {
                GridManager.Singleton.AddGameObjectToLocation(owner.transform.position, owner.gameObject);
                poiStatus = Globals.POIStatus.Complete;
                location.NeedsUpdate();
            }
        }
    }

    private void FindNewPath(bool forcedRandom = false, int length = 5)
    {
        Vector3 target = new Vector3();
        ActionBase targetAttack = null;

        // The new heading turns up to 120 degrees either way from the current facing.
        float rotation = Random.Range(-120f, 120f);

        owner.transform.rotation *= Quaternion.Euler(0, rotation, 0);

        // The walk length is 1 to length minus 1 grid cells, because the integer upper bound is
        // excluded.
        target = owner.transform.position + owner.transform.forward * Globals.GridSpacing * Random.Range(1, length);
        owner.SetPath(owner.transform.position, target, targetAttack, true);
    }

    private bool isInside;
    private Globals.POIStatus poiStatus = Globals.POIStatus.NotStarted;
    private ActionBase.POILocation location;
    private WalkBase owner;

    private bool enRouteStarted = true;
    private bool walkInside = true;
}
