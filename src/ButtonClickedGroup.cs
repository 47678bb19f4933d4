using UnityEngine;

/// <summary>
/// Buttons that share a group accept one click between them per minTimeBetweenClicks (unscaled
/// seconds), so one touch or a quick double tap cannot fire two of them.
/// </summary>
public class ButtonClickedGroup : MonoBehaviour
{
    public float minTimeBetweenClicks = 0.3f;
    private float lastClickTime = float.NegativeInfinity;

    public bool AllowClick()
    {
        float now = Time.realtimeSinceStartup;
        if (now - lastClickTime < minTimeBetweenClicks)
            return false;
        lastClickTime = now;
        return true;
    }
}
