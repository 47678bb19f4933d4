/*
 * Holds the store's product ID strings and hands them to JEIAPController through GetGoods. The
 * three single IDs go through AddPurchase one at a time. The three gold-pack arrays go through
 * AddPurchases, each as one call.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class JESniperStore
{
    /// <summary>
    /// Registers every store product with the purchase controller
    /// as a non-consumable purchase.
    /// </summary>
    public static void GetGoods()
    {
        JEIAPController.AddPurchase(JESniperStore.NO_ADDS_NONCONS_PRODUCT_ID, ProductType.NonConsumable);
        JEIAPController.AddPurchase(JESniperStore.UNLOCK_ALL_LEVELS_ID, ProductType.NonConsumable);
        JEIAPController.AddPurchase(JESniperStore.UNLOCK_ALL_WEAPONS_ID, ProductType.NonConsumable);
        // Each call passes a whole array of eight IDs, so all eight packs of one size get the same
        // product type.
        JEIAPController.AddPurchases(JESniperStore.GOLDPACK_SMALL_IDS, ProductType.NonConsumable);
        JEIAPController.AddPurchases(JESniperStore.GOLDPACK_MEDIUM_IDS, ProductType.NonConsumable);
        JEIAPController.AddPurchases(JESniperStore.GOLDPACK_LARGE_IDS, ProductType.NonConsumable);

    }

    //Identifier names, names only should be used.
    //NOT THE PRODUCT IDS!
    public enum AllPurchases
    {
        /// <summary>
        /// These names are kept apart from the ID strings below, and nothing in this class maps a
        /// name to its ID.
        /// </summary>
        PremiumVersion,
        UnlockAllLevels,
        UnlockAllWeapons,

        //Money packs! Small, medium and large.
        GoldPackSmall,
        GoldPackMedium,
        GoldPackLarge
    };

    //These are all products.

    public const string NO_ADDS_NONCONS_PRODUCT_ID = "full_game_01";

    public const string UNLOCK_ALL_LEVELS_ID = "all_levels_unlock";

    public const string UNLOCK_ALL_WEAPONS_ID = "all_weapons_unlock";

    /// <summary>
    /// These arrays are static fields, not constants, so their contents can change at runtime, and
    /// GetGoods registers whatever they hold when it runs.
    /// </summary>
    public static string[] GOLDPACK_SMALL_IDS = { "goldpack_small_01", "goldpack_small_02", "goldpack_small_03",
              "goldpack_small_04", "goldpack_small_05", "goldpack_small_06", "goldpack_small_07", "goldpack_small_08"
            };

    public static string[] GOLDPACK_MEDIUM_IDS = { "goldpack_medium_01", "goldpack_medium_02", "goldpack_medium_03",
              "goldpack_medium_04", "goldpack_medium_05", "goldpack_medium_06", "goldpack_medium_07", "goldpack_medium_08"
            };

    public static string[] GOLDPACK_LARGE_IDS = { "goldpack_large_01", "goldpack_large_02", "goldpack_large_03",
              "goldpack_large_04", "goldpack_large_05", "goldpack_large_06", "goldpack_large_07", "goldpack_large_08"
            };

}
