// Game namespaces that files import but never use; declared empty so the imports resolve.
// Assets.Scripts.System.Debug is left out on purpose: even empty, it would capture Debug.Log
// inside Assets.Scripts.System.* (JELevelData, JEChallange).
namespace Assets.Scripts.Component.Interaction.Triggers { }
namespace Assets.Scripts.Extension { }
namespace Assets.Scripts.GamePlaySystem { }
namespace Assets.Scripts.GUI.Credits { }
namespace Assets.Scripts.NPC.Movement { }
namespace Assets.Scripts.System.GlobalSystem { }
namespace Assets.Scripts.System.HUD { }
namespace Assets.Scripts.UserInterface.Screens { }
