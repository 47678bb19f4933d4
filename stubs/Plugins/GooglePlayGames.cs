// Stand-in for the Google Play Games saved-game metadata type (GooglePlayGames.BasicApi.SavedGame), the one part the game names.
namespace GooglePlayGames.BasicApi.SavedGame
{
    public interface ISavedGameMetadata
    {
    }
}
