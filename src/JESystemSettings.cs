using Assets.Scripts.System.Security;
using UnityEngine;

// Device settings: the iPad check and the render resolution level, kept in the saved data and
// applied to the screen as a share of its native resolution.
public static class JESystemSettings
{
    public enum JEResolutionLevel
    {
        small,
        medium,
        pixelPerfect
    }

    const string ResolutionKey = "ScreenResolutionLevel";
    static readonly float[] resolutionScale = { 0.5f, 0.75f, 1f };
    static bool loaded;
    static JEResolutionLevel level;
    static Resolution native;

    // An iPad screen is 4:3.
    public static bool isIpad
    {
        get { return Mathf.Abs((float)Mathf.Max(Screen.width, Screen.height) / Mathf.Min(Screen.width, Screen.height) - 4f / 3f) < 0.01f; }
    }

    public static JEResolutionLevel currentScreenRes
    {
        get
        {
            if (!loaded)
                Apply((JEResolutionLevel)JEDataAccess.GetInt(ResolutionKey, (int)JEResolutionLevel.pixelPerfect));
            return level;
        }
        set
        {
            Apply(value);
            JEDataAccess.SetInt(ResolutionKey, (int)level);
        }
    }

    static void Apply(JEResolutionLevel value)
    {
        if (!loaded)
            native = Screen.currentResolution;
        loaded = true;
        level = (JEResolutionLevel)Mathf.Clamp((int)value, 0, resolutionScale.Length - 1);
        float scale = resolutionScale[(int)level];
        Screen.SetResolution(Mathf.RoundToInt(native.width * scale), Mathf.RoundToInt(native.height * scale), true);
    }
}
