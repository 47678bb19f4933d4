// The game's own pause flag: paused systems stop advancing while it is set (Time.timeScale is set
// separately by whoever pauses).
public static class JEEnginePause
{
    public static bool SystemPaused;
}
