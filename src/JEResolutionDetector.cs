/*
 * On enable, fires the trigger on an iPad, then switches itself off so it acts only once per
 * enable.
 */
using UnityEngine;

public class JEResolutionDetector : MonoBehaviour {

    public OnTriggerInteraction ipadResolutionDetected;

    void OnEnable()
    {
        if (JESystemSettings.isIpad)
        {
            ipadResolutionDetected.Trigger();
        }
        this.enabled = false;
    }
}
