/*
 * Runs the same open, close and reopen steps for a building door: the open clip starts once per
 * cycle, the door waits delayBeforeOpening seconds before swinging, and Inside resets both once
 * the door is closed. Each step is polled every frame until it returns true.
 */
using UnityEngine;

public class POIDoor : ActionBase.POILocation
{
    GameObject door;
    public AnimationClip enterClip;
    public Transform closedDoor;
    public Transform enterDoor;
    public Transform exitDoor;

    public float openingSpeed = 1.0f;
    public float delayBeforeOpening = 0.5f;
    float cDelayOpen = 0;

    bool playedOpen = false;

    public POIDoor(ActionBase owner, Vector3 position, Globals.POIType type)
        : base( owner, position, type)
    {
    }

    public GameObject Door
    {
        set { door = value; }
    }

    public override bool Enter(Animation animation)
    {
        // Skips everything while the door still stands at the exit pose.
        if (Globals.RotationDifference(door.transform.rotation, exitDoor.rotation) < 15)
        {
            return true;
        }

        // playedOpen limits the cross-fade to one start per cycle; it starts before the delay, so
        // the clip runs while the door waits.
        if (animation != null && !playedOpen)
        {
            playedOpen = true;
            animation.CrossFade(enterClip.name, 0.01f);
        }

        // With delayBeforeOpening 0.5 and 0.02 s frames, 25 calls return false before the door
        // moves.
        if (cDelayOpen < delayBeforeOpening)
        {
            cDelayOpen += Time.deltaTime;
            return false;
        }

        // Each call closes a share of the remaining gap, 2 percent at 0.02 s and speed 1, so the
        // door eases in and never quite arrives, hence the 15 threshold.
        door.transform.rotation = Quaternion.Lerp(door.transform.rotation,
                                                         enterDoor.rotation, Time.deltaTime * openingSpeed);
        if (Globals.RotationDifference(door.transform.rotation, enterDoor.rotation) < 15)
        {
            return true;
        }

        return false;
    }

    public override bool Inside(Animation animation)
    {
        if (GridManager.IsLocationOccupied(Position) && Globals.RotationDifference(door.transform.rotation, exitDoor.rotation) < 15)
        {
            return false;
        }
        door.transform.rotation = Quaternion.Lerp(door.transform.rotation,
                                                        closedDoor.rotation, Time.deltaTime * openingSpeed);
        if (Globals.RotationDifference(door.transform.rotation, closedDoor.rotation) < 5)
        {
            // Reset here so the next Enter plays the clip and waits again.
            playedOpen = false;
            cDelayOpen = 0;
            return true;
        }

        return false;
    }

    public override bool Exit(Animation animation)
    {
        door.transform.rotation = Quaternion.Lerp(door.transform.rotation,
                                                        exitDoor.rotation, Time.deltaTime * openingSpeed);
        if (Globals.RotationDifference(door.transform.rotation, exitDoor.rotation) < 15)
        {
            return true;
        }

        return false;
    }

}
