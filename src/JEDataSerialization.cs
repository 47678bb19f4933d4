using System;

/// <summary>
/// Writes ints (4 bytes, little-endian) and bools (1 byte) into a save blob at a position and
/// returns the position after them; the readers take them back in the same layout.
/// </summary>
public static class JEDataSerialization
{
    public static int Serialize(byte[] data, int startPos, int value)
    {
        for (int i = 0; i < 4; i++)
            data[startPos + i] = (byte)(value >> (8 * i));
        return startPos + 4;
    }

    public static int Serialize(byte[] data, int startPos, bool value)
    {
        data[startPos] = (byte)(value ? 1 : 0);
        return startPos + 1;
    }

    public static int DeserializeInt(byte[] data, ref int startPos)
    {
        int value = 0;
        DeserializeTo(data, ref startPos, ref value);
        return value;
    }

    public static bool DeserializeBool(byte[] data, ref int startPos)
    {
        if (data == null || startPos >= data.Length)
            return false;
        return data[startPos++] != 0;
    }

    /// <summary>
    /// Leaves value and startPos unchanged when the blob ends before a whole int.
    /// </summary>
    public static void DeserializeTo(byte[] data, ref int startPos, ref int value)
    {
        if (data == null || startPos + 4 > data.Length)
            return;
        value = BitConverter.ToInt32(new[] { data[startPos], data[startPos + 1], data[startPos + 2], data[startPos + 3] }, 0);
        startPos += 4;
    }
}
