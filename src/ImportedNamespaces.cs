// Game namespaces outside Assets.Scripts that files import but never use; declared empty so the imports resolve.
namespace JE.Assets.Scripts.Physics.BodyDismemberment { }
namespace SharedAssets.Scripts.General.Settings { }
