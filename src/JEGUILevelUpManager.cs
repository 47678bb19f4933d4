using Assets.Scripts.System.Security;

/// <summary>
/// Save section of the level-up screen: the highest XP level it has announced ("levelUpShown"), so
/// a loaded save does not announce those levels again.
/// </summary>
public static class JEGUILevelUpManager
{
    const string ShownKey = "levelUpShown";

    public static int Serialize(byte[] data, int startPos)
    {
        return JEDataSerialization.Serialize(data, startPos, JEDataAccess.GetInt(ShownKey, 0));
    }

    public static int Deserialize(byte[] data, int startPos)
    {
        // Data that ends here leaves the stored level as it is.
        if (data != null && startPos + 4 <= data.Length)
            JEDataAccess.SetInt(ShownKey, JEDataSerialization.DeserializeInt(data, ref startPos));
        return startPos;
    }
}
