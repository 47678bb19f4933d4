using System.Collections.Generic;
using Assets.Scripts.System.Security;

/// <summary>
/// The store purchases owned, one flag per product of JESniperStore in JEDataAccess: the premium
/// version under "fullGameUnlocked" (the flag JEStartFirst checks), the others under "purchased" +
/// id.
/// </summary>
public static class JESniperStoreController
{
    static List<string> ProductIds()
    {
        var ids = new List<string> { JESniperStore.NO_ADDS_NONCONS_PRODUCT_ID, JESniperStore.UNLOCK_ALL_LEVELS_ID, JESniperStore.UNLOCK_ALL_WEAPONS_ID };
        ids.AddRange(JESniperStore.GOLDPACK_SMALL_IDS);
        ids.AddRange(JESniperStore.GOLDPACK_MEDIUM_IDS);
        ids.AddRange(JESniperStore.GOLDPACK_LARGE_IDS);
        return ids;
    }

    static string Key(string productId)
    {
        return productId == JESniperStore.NO_ADDS_NONCONS_PRODUCT_ID ? "fullGameUnlocked" : "purchased" + productId;
    }

    // Layout: the product count, then one bool per product in ProductIds order.
    public static int SerializePurchases(byte[] data, int startPos)
    {
        List<string> ids = ProductIds();
        startPos = JEDataSerialization.Serialize(data, startPos, ids.Count);
        foreach (string id in ids)
            startPos = JEDataSerialization.Serialize(data, startPos, JEDataAccess.GetBool(Key(id), false));
        return startPos;
    }

    // Ownership comes from the store alone: a loaded save's flags are read past and grant nothing.
    public static int DeserializePurchases(byte[] data, int startPos)
    {
        int count = JEDataSerialization.DeserializeInt(data, ref startPos);
        for (int i = 0; i < count; i++)
            JEDataSerialization.DeserializeBool(data, ref startPos);
        return startPos;
    }
}
