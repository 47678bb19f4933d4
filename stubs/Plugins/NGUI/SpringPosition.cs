// Stand-in for NGUI's SpringPosition: eases the (local or world) position toward target each frame, then disables itself and calls onFinished.
using UnityEngine;

/// <summary>
/// Each frame closes 1 − e^(−strength·dt) of the remaining gap (strength 10, dt 0.1: about 63%);
/// Begin clears the threshold so the next update sets it.
/// </summary>
public class SpringPosition : MonoBehaviour
{
    public delegate void OnFinished();

    public Vector3 target;
    public float strength = 10f;
    public bool worldSpace;
    public OnFinished onFinished;

    float mThreshold;

    void Update()
    {
        Vector3 pos = worldSpace ? transform.position : transform.localPosition;
        // Done once within a thousandth of the starting distance.
        if (mThreshold == 0f)
            mThreshold = Mathf.Max((target - pos).sqrMagnitude * 1e-6f, 1e-10f);

        pos = Vector3.Lerp(pos, target, 1f - Mathf.Exp(-strength * Time.deltaTime));
        bool done = (target - pos).sqrMagnitude <= mThreshold;
        if (done)
            pos = target;
        if (worldSpace)
            transform.position = pos;
        else
            transform.localPosition = pos;

        if (done)
        {
            OnFinished callback = onFinished;
            enabled = false;
            if (callback != null)
                callback();
        }
    }

    public static SpringPosition Begin(GameObject go, Vector3 pos, float strength, bool worldSpace)
    {
        SpringPosition sp = go.GetComponent<SpringPosition>();
        if (sp == null)
            sp = go.AddComponent<SpringPosition>();
        sp.target = pos;
        sp.strength = strength;
        sp.worldSpace = worldSpace;
        sp.onFinished = null;
        sp.mThreshold = 0f;
        sp.enabled = true;
        return sp;
    }
}
