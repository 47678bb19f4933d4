// Stand-in for the Google Play Games plug-in's saved games (PlayGamesPlatform.Instance.SavedGame, GooglePlayGames.BasicApi.SavedGame)
// and its sign-out: saved games kept in memory by name; open, read, commit and fetch-all answer through their callbacks at once;
// SignOut ends the Social local user's session.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        static PlayGamesPlatform instance;

        public static PlayGamesPlatform Instance
        {
            get { return instance ?? (instance = new PlayGamesPlatform()); }
        }

        public ISavedGameClient SavedGame { get; } = new MemorySavedGameClient();

        /// <summary>
        /// This stub only marks Unity's local user as not authenticated, while the plug-in signs
        /// the player out of Play Games itself.
        /// </summary>
        public void SignOut()
        {
            var user = UnityEngine.Social.localUser as UnityEngine.SocialPlatforms.LocalUser;
            if (user != null) user.SetAuthenticated(false);
        }
    }

    // Committed games by file name. An opened game may be read and committed; what open and commit hand back is a
    // copy of the game's metadata, so a later commit does not change metadata handed out before.
    class MemorySavedGameClient : ISavedGameClient
    {
        class Metadata : ISavedGameMetadata
        {
            public bool IsOpen { get; set; }
            public string Filename { get; set; }
            public DateTime LastModifiedTimestamp { get; set; }
        }

        readonly Dictionary<string, byte[]> data = new Dictionary<string, byte[]>();
        readonly Dictionary<string, DateTime> modified = new Dictionary<string, DateTime>();

        Metadata Game(string filename, bool open)
        {
            DateTime when;
            modified.TryGetValue(filename, out when);
            return new Metadata { Filename = filename, IsOpen = open, LastModifiedTimestamp = when };
        }

        /// <summary>
        /// The plug-in needs a signed-in player, may answer later, and settles conflicts by
        /// resolutionStrategy; this stub ignores source and resolutionStrategy and fails only on an
        /// empty name.
        /// </summary>
        public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            if (string.IsNullOrEmpty(filename))
                callback(SavedGameRequestStatus.BadInputError, null);
            else
                callback(SavedGameRequestStatus.Success, Game(filename, true));
        }

        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
        {
            byte[] bytes;
            if (metadata == null || !metadata.IsOpen)
                completedCallback(SavedGameRequestStatus.BadInputError, null);
            else
                completedCallback(SavedGameRequestStatus.Success, data.TryGetValue(metadata.Filename, out bytes) ? (byte[])bytes.Clone() : new byte[0]);
        }

        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            if (metadata == null || !metadata.IsOpen || updatedBinaryData == null)
            {
                callback(SavedGameRequestStatus.BadInputError, null);
                return;
            }
            data[metadata.Filename] = (byte[])updatedBinaryData.Clone();
            modified[metadata.Filename] = DateTime.Now;
            callback(SavedGameRequestStatus.Success, Game(metadata.Filename, false));
        }

        /// <summary>
        /// Only games committed through this client are listed, and source is ignored, where the
        /// plug-in uses it to choose between cache and network.
        /// </summary>
        public void FetchAllSavedGames(DataSource source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> callback)
        {
            var games = new List<ISavedGameMetadata>();
            foreach (string filename in data.Keys)
                games.Add(Game(filename, false));
            callback(SavedGameRequestStatus.Success, games);
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum DataSource { ReadCacheOrNetwork, ReadNetworkOnly }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// The plug-in also has timeout, internal and authentication error statuses, which this stub
    /// never gives.
    /// </summary>
    public enum SavedGameRequestStatus { Success = 1, BadInputError = -4 }

    public enum ConflictResolutionStrategy { UseLongestPlaytime }

    public interface ISavedGameMetadata
    {
        bool IsOpen { get; }
        string Filename { get; }
        DateTime LastModifiedTimestamp { get; }
    }

    // The changes a commit makes to a game's metadata besides its data; the stand-in keeps none.
    public struct SavedGameMetadataUpdate
    {
        public class Builder
        {
            public SavedGameMetadataUpdate Build() { return new SavedGameMetadataUpdate(); }
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void FetchAllSavedGames(DataSource source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> callback);
    }
}
