// Stand-in for NGUI's UIRoot and UIAnchor: the root scales its children so that activeHeight UI pixels span the screen height.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public enum Scaling { PixelPerfect, FixedSize }

    public Scaling scalingStyle = Scaling.PixelPerfect;
    public int manualHeight = 720;
    public int minimumHeight = 320;
    public int maximumHeight = 1536;

    // UI pixels the screen height is worth.
    int activeHeight
    {
        get
        {
            if (scalingStyle == Scaling.FixedSize)
                return Mathf.Max(1, manualHeight);
            return Mathf.Clamp(Mathf.Max(1, Screen.height), minimumHeight, maximumHeight);
        }
    }

    // UI pixels per screen pixel.
    float pixelSizeAdjustment
    {
        get { return (float)activeHeight / Mathf.Max(1, Screen.height); }
    }

    public static float GetPixelSizeAdjustment(GameObject go)
    {
        UIRoot root = NGUITools.FindInParents<UIRoot>(go);
        return root != null ? root.pixelSizeAdjustment : 1f;
    }

    void Start() { Rescale(); }

    void Update() { Rescale(); }

    // A UI camera of orthographic size 1 sees 2 units of height.
    void Rescale()
    {
        transform.localScale = Vector3.one * (2f / activeHeight);
    }
}

public class UIAnchor : MonoBehaviour
{
    public Camera uiCamera;

    void Awake()
    {
        if (uiCamera == null)
            uiCamera = NGUITools.FindInParents<Camera>(gameObject);
    }
}
