// Stand-in for Unity's services: PlayerPrefs (a dictionary saved to a file), Social (a local platform that keeps what is reported), Purchasing's ProductType.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    // Kept in memory; Save writes PlayerPrefs.txt under Application.persistentDataPath, read back on first use
    // (and again when that path changes).
    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs != null && loadedFrom == FilePath) return prefs;
                prefs = new Dictionary<string, object>();
                loadedFrom = FilePath;
                if (!File.Exists(loadedFrom)) return prefs;
                foreach (string line in File.ReadAllLines(loadedFrom))
                {
                    string[] p = line.Split('|');
                    if (p.Length != 3) continue;
                    string key = Uri.UnescapeDataString(p[1]), value = Uri.UnescapeDataString(p[2]);
                    if (p[0] == "i") prefs[key] = int.Parse(value, CultureInfo.InvariantCulture);
                    else if (p[0] == "f") prefs[key] = float.Parse(value, CultureInfo.InvariantCulture);
                    else prefs[key] = value;
                }
                return prefs;
            }
        }

        static T Get<T>(string key, T defaultValue)
        {
            object v;
            return Prefs.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { Prefs[key] = value; }
        public static void SetFloat(string key, float value) { Prefs[key] = value; }
        public static void SetString(string key, string value) { Prefs[key] = value ?? ""; }
        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { Prefs.Remove(key); }
        public static void DeleteAll() { Prefs.Clear(); }

        public static void Save()
        {
            var lines = new List<string>();
            foreach (var kv in Prefs)
            {
                string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string value = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                lines.Add(type + "|" + Uri.EscapeDataString(kv.Key) + "|" + Uri.EscapeDataString(value));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(loadedFrom));
            File.WriteAllLines(loadedFrom, lines);
        }
    }

    // Calls go to Social.Active, by default a LocalSocialPlatform; a run reads its scores and achievements.
    public static class Social
    {
        public static ISocialPlatform Active { get; set; } = new LocalSocialPlatform();
        public static ILocalUser localUser { get { return Active.localUser; } }
        public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
        public static void LoadAchievements(Action<IAchievement[]> callback) { Active.LoadAchievements(callback); }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        bool completed { get; }
    }

    public interface IScore
    {
        string leaderboardID { get; set; }
        long value { get; set; }
        string userID { get; }
    }

    /// <summary>
    /// Unity's ISocialPlatform also declares Authenticate, LoadUsers, LoadScores,
    /// CreateLeaderboard, CreateAchievement, LoadAchievementDescriptions, ShowAchievementsUI and
    /// ShowLeaderboardUI. This one keeps only these four, and Social forwards only these.
    /// </summary>
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void LoadAchievements(Action<IAchievement[]> callback);
    }

    public class LocalUser : ILocalUser
    {
        public string userName { get; set; } = "Local User";
        public string id { get; set; } = "0";
        public bool authenticated { get; private set; }
        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            if (callback != null) callback(true);
        }

        // As on Unity's own local user (SocialPlatforms.Impl.LocalUser): the platform signs the user in or out.
        public void SetAuthenticated(bool value) { authenticated = value; }
    }

    public class Achievement : IAchievement
    {
        public string id { get; set; }
        public double percentCompleted { get; set; }
        public bool completed { get { return percentCompleted >= 100.0; } }
    }

    public class Score : IScore
    {
        public string leaderboardID { get; set; }
        public long value { get; set; }
        public string userID { get; set; }
    }

    // Reports succeed once the local user is authenticated (and fail before); each is kept.
    public class LocalSocialPlatform : ISocialPlatform
    {
        public readonly LocalUser user = new LocalUser();
        public readonly List<Score> scores = new List<Score>();
        public readonly List<Achievement> achievements = new List<Achievement>();

        public ILocalUser localUser { get { return user; } }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (user.authenticated) scores.Add(new Score { leaderboardID = board, value = score, userID = user.id });
            if (callback != null) callback(user.authenticated);
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (user.authenticated)
            {
                Achievement a = achievements.Find(x => x.id == achievementID);
                if (a == null) achievements.Add(a = new Achievement { id = achievementID });
                a.percentCompleted = Math.Max(a.percentCompleted, progress);
            }
            if (callback != null) callback(user.authenticated);
        }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            if (callback != null) callback(achievements.ToArray());
        }
    }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
}
