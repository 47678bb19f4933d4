/*
 * Fires onStart at startup, then polls the button each frame. Once it reports clicked, fires
 * onComplete and disables itself so it cannot fire again.
 */
using UnityEngine;

public class JECutSceneByButtonClick : MonoBehaviour
{
    public OnTriggerInteraction onStart = null;
    public OnTriggerInteraction onComplete = null;
    public ButtonClicked reactOn = null;

    void Start()
    {
        if (reactOn == null)
            throw new UnityException("Need to add a button to react on");
        if (onStart != null)
            onStart.OnTrigger(false);
    }

    void Update()
    {
        if (reactOn.isClicked)
        {
            if (onComplete != null)
                onComplete.OnTrigger(false);

            enabled = false;
        }
    }
}
