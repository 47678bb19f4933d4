using UnityEngine;

public static class Extensions
{
    // The time of the curve's last key, 0 for a curve without keys.
    public static float LastKeyFrameTime(this AnimationCurve curve)
    {
        return curve.length > 0 ? curve[curve.length - 1].time : 0f;
    }

    public static float AnimationCurveTotalTime(this AnimationCurve curve)
    {
        return curve.LastKeyFrameTime();
    }

    // A descendant with the name at any depth, the direct children first, or null.
    public static Transform Search(this Transform parent, string name)
    {
        foreach (Transform child in parent)
            if (child.name == name)
                return child;
        foreach (Transform child in parent)
        {
            Transform found = child.Search(name);
            if (found != null)
                return found;
        }
        return null;
    }

    public static string ExtendWithZerosFirst(this string text, int width)
    {
        return text.PadLeft(width, '0');
    }
}
