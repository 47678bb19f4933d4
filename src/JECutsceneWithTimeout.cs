/*
 * Fires onStart at startup and onComplete once duration has run out, then disables itself. The
 * check runs before the decrement, so completion comes on the frame after zero.
 */
using UnityEngine;

public class JECutsceneWithTimeout : MonoBehaviour
{
    public OnTriggerInteraction onStart = null;
    public OnTriggerInteraction onComplete = null;
    public float duration = 10.0f;

    float timeLeft = 0;

    void Start()
    {
        timeLeft = duration;
        if (onStart != null)
            onStart.OnTrigger(false);
    }

    void Update()
    {
        if (timeLeft <= 0)
        {
            if (onComplete != null)
                onComplete.OnTrigger(false);

            enabled = false;
        }

        timeLeft -= Time.deltaTime;
    }
}
