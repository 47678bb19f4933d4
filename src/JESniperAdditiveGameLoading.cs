/*
 * Sets up a sniper level scene. Awake resets the per-level statistics and applies the level
 * settings. It also configures the RVO simulator and additively loads the control, menus and
 * optional extra-data scenes. Start then wires up objects found by name: it places and limits the
 * SniperMouse, moves the sniper health object onto the active placement, parents the menus under
 * the UI camera and connects the pause, game-over and victory triggers to their menus. Update
 * counts play time, eases time scale back to 1 after a pause and turns the GUI camera light with
 * the mouse.
 */
using UnityEngine;

public class JESniperAdditiveGameLoading : MonoBehaviour {
	/// <summary>
	/// Points to the most recently awakened instance.
	/// </summary>
	public static JESniperAdditiveGameLoading active;
	
	public bool fpsGame = false;
	public string controlScene;
	public string menusScene;
	public string extraDataScene;
	/// <summary>
	/// While this is true, Update ramps the time scale up, and it clears the flag once the scale
	/// reaches 1.
	/// </summary>
	[HideInInspector]
	public bool resumeFromPause = false;
	
	public bool useFlashlight = false;
	public static bool flashlightActive = false;
	
	public bool useGlobalItems = true;
	
	public float minimumX = -360F;
	public float maximumX = 360F;
	public float minimumY = -60F;
	public float maximumY = 60F;
	
	public OnTriggerInteraction pauseTrigger;
	public OnTriggerInteraction gameoverTrigger;
	public OnTriggerInteraction victoryTrigger;
	
	public GameObject sniperCameraLocation;
	
	public JELastLevelPlayed.LastLevelPlayed levelType = JELastLevelPlayed.LastLevelPlayed.Story;
	
	public float guiCameraLightRotation = 0;
	public float guiCameraLightRotationFactor = 0.1f;
	
	private float lastUpdate;
	private GameObject jeGUICamera;
	
	// Use this for initialization
	void Awake () {
		JESniperAdditiveGameLoading.active = this;
		
		// The level starts: its record is loaded and the last level's kills, hits and shots cleared.
		GlobalStatistics.CurrentLevel = new Assets.Scripts.System.Level.JELevelData(Application.loadedLevelName);
		GlobalStatistics.AllDeathDescriptors.Clear();
		GlobalStatistics.DeathDescGroup = new Assets.Scripts.Common.JEDeathDescriptorGroup<GlobalStatistics.DeathDescriptor>();
		GlobalStatistics.HitDescriptors.Clear();
		GlobalStatistics.SniperShotsFired = GlobalStatistics.TotalHits = 0;
		
		JESniperAdditiveGameLoading.flashlightActive =
			this.useFlashlight;
		
		JELastLevelPlayed.lastLevel = levelType;
		
		JEDebugSelectedSkills.debugSkills = null;
		JEDebugSelectedWeapons.debugWeapons = null;
		
		RVO.Simulator.Create();
		RVO.Simulator.Instance.Clear();
		RVO.Simulator.Instance.SetNumWorkers(4);
		RVO.Simulator.Instance.setTimeStep(0.25f);
		RVO.Simulator.Instance.setAgentDefaults(15.0f, 10, 10.0f, 10.0f, 1.5f, 2.0f, new RVO.Vector2(0.0f, 0.0f));
		
		//loading needed game scenes
		Application.LoadLevelAdditive(controlScene);
		Application.LoadLevelAdditive(menusScene);
		// The extra-data scene is optional, and an empty name skips loading it.
		if (extraDataScene != string.Empty) {
			Application.LoadLevelAdditive(extraDataScene);
		}
	}
	
	void Update() {
		// Play time runs until the level is completed (or paused).
		if (!JEEnginePause.SystemPaused)
			GlobalStatistics.CurrentLevel.currentPlayTime += Time.deltaTime;
		
		if (resumeFromPause) {
			// Unscaled delta keeps the ramp moving while timeScale is low. At 0.5 per second, a
			// ramp from 0 reaches 1 in two seconds and then the flag clears.
			Time.timeScale += 0.5f * Time.unscaledDeltaTime;
			Time.timeScale = Mathf.Min(1, Time.timeScale);
			if (Time.timeScale >= 1) {
				resumeFromPause = false;
			}
		}
		
		// The light's yaw follows the mouse: a base of 0, RotationX of 90 and factor of 0.1 give 9
		// degrees.
		jeGUICamera.transform.localRotation = Quaternion.Euler(0, guiCameraLightRotation + SniperMouse.Singleton.RotationX * guiCameraLightRotationFactor, 0);
	}
	
	// Use this for initialization
	void Start () {
		var sniperHealtObject = GameObject.Find("SceneGameLogic/SniperHealth");
		var sceneGameLogic = GameObject.Find("SceneGameLogic");
		// The level list (loaded with the scenes) names the level's leaderboard and achievement.
		var levelRelation = GlobalStatistics.levelList.GetCurrentLevel(GlobalStatistics.CurrentLevel.name);
		// If the level is not in the list, the high score and achievement IDs are left unchanged.
		if (levelRelation != null) {
			GlobalStatistics.CurrentLevel.highScoreID = levelRelation.GetHighScoreID();
			GlobalStatistics.CurrentLevel.achievementID = levelRelation.GetAchievementID();
		}
		var uiCamera = sceneGameLogic.transform.Search("UI_Camera").gameObject;
		jeGUICamera = sceneGameLogic.transform.Search("JEGUICamera").gameObject;
		
		// The true argument includes inactive children, so every debug item under SceneGameLogic
		// is disabled when global items are off.
		var jeDebugItems = sceneGameLogic.GetComponentsInChildren<JEDebugSelectedItems>(true);
		if (!useGlobalItems) {
			foreach(var debugItem in jeDebugItems) {
				debugItem.enabled = false;
			}
		}
		
		jeGUICamera.transform.localRotation = Quaternion.Euler(0, guiCameraLightRotation, 0);
		
		if (sceneGameLogic == null)
			throw new UnityException("No Weapons Found!");
		
		var connector = sceneGameLogic.GetComponent<JEMenuConnector>();
		var mouse = sceneGameLogic.GetComponentInChildren<SniperMouse>();
		// The camera rig starts at this level's sniper location and takes this level's look
		// limits.
		mouse.transform.position = sniperCameraLocation.transform.position;
		mouse.transform.localRotation = sniperCameraLocation.transform.localRotation;
		mouse.maximumX = maximumX;
		mouse.maximumY = maximumY;
		mouse.minimumY = minimumY;
		mouse.minimumX = minimumX;
		
		// Only non-FPS levels use the health object. It is moved under the active placement and
		// handed to that placement's ReferenceBase.
		if (!fpsGame) {
			if (sniperHealtObject == null)
				throw new UnityException("No Sniper health found!");
			
			sniperHealtObject.transform.parent = 
				SniperPlayerHealthPlacer.activePlacement.gameObject.transform;
			
			//setting reference base health
			var refBase = SniperPlayerHealthPlacer.activePlacement.gameObject.GetComponentInChildren<ReferenceBase>();
			refBase.healthHolder = sniperHealtObject.gameObject;
		}
		
		var sceneMenus = GameObject.Find("SceneGameLogic_Menus");
		
		// Zero local position and rotation put the menus exactly at the UI camera's origin.
		sceneMenus.transform.parent = uiCamera.transform;
		sceneMenus.transform.localPosition = Vector3.zero;
		sceneMenus.transform.localRotation = Quaternion.Euler(Vector3.zero);
		
		var pauseMenu = sceneMenus.transform.Search("01 Prefab_Pause").gameObject;
		if (pauseMenu == null)
			throw new UnityException("No Pause menu!");
		
		var pauseMenuTriggers = pauseMenu.GetComponentsInChildren<OnTriggerInteraction>(true);
		// Each trigger activates its menu plus the first OnTriggerInteraction found inside it,
		// including inactive ones.
		pauseTrigger.activate = new Object[] { pauseMenu, pauseMenuTriggers[0] };
		
		// The pause button's click now fires the pause trigger.
		connector.connectPauseWithButtonOnClick.onClick = pauseTrigger;
		
		var gameOverMenu = sceneMenus.transform.Search("02 Prefab_GameOver").gameObject;
		if (gameOverMenu == null)
			throw new UnityException("No Gameover menu!");
		
		// The game-over and victory menus are wired the same way as pause, but without a button.
		var gameOverMenuTriggers = gameOverMenu.GetComponentsInChildren<OnTriggerInteraction>(true);
		gameoverTrigger.activate = new Object[] { gameOverMenu, gameOverMenuTriggers[0] };
		
		var victoryMenu = sceneMenus.transform.Search("03 Prefab_Victory").gameObject;
		if (victoryMenu == null)
			throw new UnityException("No Victory menu!");
		
		var victoryTriggers = victoryMenu.GetComponentsInChildren<OnTriggerInteraction>(true);
		victoryTrigger.activate = new Object[] { victoryMenu, victoryTriggers[0] };
	}
}
