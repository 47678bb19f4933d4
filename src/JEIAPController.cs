using System.Collections.Generic;
using UnityEngine.Purchasing;

/// <summary>
/// The products registered with the store, by product id. Registering grants nothing: whether a
/// product is owned is kept apart (JESniperStoreController).
/// </summary>
public static class JEIAPController
{
    public static readonly Dictionary<string, ProductType> products = new Dictionary<string, ProductType>();

    // Registering an id again replaces its type.
    public static void AddPurchase(string productId, ProductType type)
    {
        products[productId] = type;
    }

    public static void AddPurchases(string[] productIds, ProductType type)
    {
        foreach (string id in productIds)
            AddPurchase(id, type);
    }
}
