/*
 * Each enable fires one camera shake, if a shake exists, then deactivates itself for reuse.
 */
using UnityEngine;

public class JECameraShakeTrigger : MonoBehaviour {
    public float delay = 0.1f;
    public float shakeStrength = 1;

    void OnEnable()
    {
        if (SniperScope.shake != null)
        {
            SniperScope.shake.DoShake(delay, shakeStrength);
        }
        gameObject.SetActive(false);
    }
}
