using Assets.Scripts.System.Security;

/// <summary>
/// Save section of the player's menu settings: control mode, gyro on/off and aim sensitivity, with
/// the defaults their menus use.
/// </summary>
public static class JEMenuLoader
{
    static readonly string[] keys = { "controlMode", "GyroSetting", "SniperMouseSensitivity" };
    static readonly int[] defaults = { 0, 0, 50 };

    public static int Serialize(byte[] data, int startPos)
    {
        for (int i = 0; i < keys.Length; i++)
            startPos = JEDataSerialization.Serialize(data, startPos, JEDataAccess.GetInt(keys[i], defaults[i]));
        return startPos;
    }

    // A setting missing at the end of the data keeps its current value.
    public static int Deserialize(byte[] data, int startPos)
    {
        for (int i = 0; i < keys.Length; i++)
        {
            if (data == null || startPos + 4 > data.Length)
                break;
            JEDataAccess.SetInt(keys[i], JEDataSerialization.DeserializeInt(data, ref startPos));
        }
        return startPos;
    }
}
