/*
 * Each frame, snaps the object up to Globals.SampleHeight when it is below it. Fires onGround when
 * it snaps or when its Rigidbody is sleeping.
 */
using UnityEngine;

public class JEOnGroundLimiter : MonoBehaviour
{

    public OnTriggerInteraction onGround;
    public bool triggerWhenPhysicsSleeping = true;

    void Update()
    {
        var groundHeight = Globals.SampleHeight(transform.position);
        if (transform.position.y < groundHeight)
        {
            var adjustedPosition = transform.position;
            adjustedPosition.y = groundHeight;
            transform.position = adjustedPosition;
            // Fires on each frame the object is found below ground.
            onGround.Trigger();
        }
        else if (transform.GetComponent<Rigidbody>() != null && transform.GetComponent<Rigidbody>().IsSleeping())
        {
            onGround.Trigger();
        }
    }
}
