// Which kind of level the player entered last.
public static class JELastLevelPlayed
{
    public enum LastLevelPlayed
    {
        Story
    }

    public static LastLevelPlayed lastLevel;
}
