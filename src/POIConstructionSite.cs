/*
 * Moves a construction site's entrance through open, close and reopen steps: Enter, Inside and
 * Exit are polled over many frames and each returns true once the rotation is near its target.
 * Each call eases entrance toward a target transform by Time.deltaTime times openingSpeed, and the
 * Entrance setter must be used before any step.
 */
using UnityEngine;

public class POIConstructionSite : ActionBase.POILocation
{
    GameObject entrance;
    GameObject workLocation;
    public AnimationClip enterClip;
    public Transform closedDoor;
    public Transform enterDoor;
    public Transform exitDoor;

    public float openingSpeed = 1.0f;

    public POIConstructionSite(ActionBase owner, Vector3 position, Globals.POIType type)
        : base(owner, position, type)
    {
    }

    public GameObject Entrance
    {
        set { entrance = value; }
    }

    public override bool Enter(Animation animation)
    {
        // Already standing at the exit pose counts as open.
        if (Globals.RotationDifference(entrance.transform.rotation, exitDoor.rotation) < 15)
        {
            return true;
        }

        if (animation != null)
        {
            // The cross-fade is restarted on every call until the entrance opens.
            animation.CrossFade(enterClip.name, 0.1f);
        }
        entrance.transform.rotation = Quaternion.Lerp(entrance.transform.rotation,
                                                         enterDoor.rotation, Time.deltaTime * openingSpeed);
        if (Globals.RotationDifference(entrance.transform.rotation, enterDoor.rotation) < 15)
        {
            return true;
        }

        return false;
    }

    public override bool Inside(Animation animation)
    {
        // Waits while the site square is occupied and the entrance still stands at the exit pose.
        if (GridManager.IsLocationOccupied(Position) && Globals.RotationDifference(entrance.transform.rotation, exitDoor.rotation) < 15)
        {
            return false;
        }
        entrance.transform.rotation = Quaternion.Lerp(entrance.transform.rotation,
                                                        closedDoor.rotation, Time.deltaTime * openingSpeed);
        // Closing needs the tighter threshold of 5, against 15 for opening.
        if (Globals.RotationDifference(entrance.transform.rotation, closedDoor.rotation) < 5)
        {
            return true;
        }

        return false;
    }

    public override bool Exit(Animation animation)
    {
        entrance.transform.rotation = Quaternion.Lerp(entrance.transform.rotation,
                                                        exitDoor.rotation, Time.deltaTime * openingSpeed);
        if (Globals.RotationDifference(entrance.transform.rotation, exitDoor.rotation) < 15)
        {
            return true;
        }

        return false;
    }

}
