/*
 * Reads and writes the game's saved values through PlayerPrefs under string keys, so all callers
 * share one key space and two callers using the same key overwrite each other. A bool reads true
 * for any non-zero stored int, and dates round-trip through DateTime.ToBinary.
 */
using UnityEngine;

namespace Assets.Scripts.System.Security
{
    /// <summary>
    /// The game's store of settings and progress, kept in PlayerPrefs. Bools are stored as 0/1,
    /// dates as their binary form in a string.
    /// </summary>
    public static class JEDataAccess
    {
        public static int GetInt(string key) { return PlayerPrefs.GetInt(key); }
        public static int GetInt(string key, int defaultValue) { return PlayerPrefs.GetInt(key, defaultValue); }
        public static void SetInt(string key, int value) { PlayerPrefs.SetInt(key, value); }

        public static bool GetBool(string key, bool defaultValue = false)
        {
            // A missing key yields the default mapped to 0 or 1, so the default comes back
            // unchanged.
            return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
        }
        public static void SetBool(string key, bool value) { PlayerPrefs.SetInt(key, value ? 1 : 0); }

        public static string GetString(string key) { return PlayerPrefs.GetString(key, string.Empty); }
        public static string GetString(string key, string defaultValue) { return PlayerPrefs.GetString(key, defaultValue); }
        public static void SetString(string key, string value) { PlayerPrefs.SetString(key, value); }

        public static global::System.DateTime GetDateTime(string key, global::System.DateTime defaultValue)
        {
            long binary;
            // A missing key and a value that does not parse as a long both return defaultValue.
            return long.TryParse(PlayerPrefs.GetString(key, string.Empty), out binary)
                ? global::System.DateTime.FromBinary(binary) : defaultValue;
        }
        public static void SetDateTime(string key, global::System.DateTime value)
        {
            PlayerPrefs.SetString(key, value.ToBinary().ToString());
        }

        public static void Save() { PlayerPrefs.Save(); }
    }
}
