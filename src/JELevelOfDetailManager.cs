/*
 * Keeps a scene-wide registry of LOD reactions and switches the active level.
 * JELevelOfDetailObject instances register through Add, which files each reaction under its LOD in
 * dictDetails and then re-applies defaultLOD. SetDetailLevel stores the chosen level, deactivates
 * the reactions of every other level and then activates the chosen one, which also sets the LOD
 * bias and fog. The static detailManager, set in Awake, is the single instance all static methods
 * use; without it only the quality settings change.
 */
using UnityEngine;
using System.Collections.Generic;

public class JELevelOfDetailManager : MonoBehaviour {

	// everyone who uses the manager, must add his detail objects to the aggregate here
    public Dictionary<JELevelOfDetailObject.LODLevels, List<JELevelOfDetailObject.LevelObjectOrTrigger>> dictDetails =
    new Dictionary<JELevelOfDetailObject.LODLevels, List<JELevelOfDetailObject.LevelObjectOrTrigger>>();

    public List<JELevelOfDetailObject> detailObjects = new List<JELevelOfDetailObject>();

    /// <summary>
    /// The last instance to run Awake; while it is null, the static methods leave reactions
    /// untouched.
    /// </summary>
    static JELevelOfDetailManager detailManager;

    public JELevelOfDetailObject.LODLevels defaultLOD = JELevelOfDetailObject.LODLevels.Low;
    public bool overwriteLastLODLevelWithDefault = true;

    public static void SetDetailLevel(JELevelOfDetailObject.LODLevels lodLevel) {

        // save value
        Assets.Scripts.System.Security.JEDataAccess.SetInt("CurrentLOD", (int) lodLevel);
        // Stored under CurrentLOD, which GetSetLODLevel reads back.
        Assets.Scripts.System.Security.JEDataAccess.Save();

        // deactivate all other graphics but current
        System.Array allValues = System.Enum.GetValues(typeof(JELevelOfDetailObject.LODLevels));
        for (int i = 0; i < allValues.Length; i++) {
            JELevelOfDetailObject.LODLevels lod = (JELevelOfDetailObject.LODLevels)allValues.GetValue(i);

            if (lodLevel != lod) {
                // Resetting the other levels before activating the chosen one means an object
                // listed under both ends up active.
                Reset(lod);
            }
        }

        // activate current
        Activate(lodLevel);
    }

    /// <summary>
    /// Ultra 1.5, High 1.0, Medium 0.5, Low 0.1 for the LOD bias; Ultra and High turn fog on,
    /// Medium and Low turn it off.
    /// </summary>
    public static void Activate(JELevelOfDetailObject.LODLevels details) {
        switch (details) {
            case JELevelOfDetailObject.LODLevels.Ultra:
                QualitySettings.lodBias = 1.5f;
                RenderSettings.fog = true;
                break;
            case JELevelOfDetailObject.LODLevels.High:
                QualitySettings.lodBias = 1.0f;
                RenderSettings.fog = true;
                break;
            case JELevelOfDetailObject.LODLevels.Medium:
                QualitySettings.lodBias = 0.5f;
                RenderSettings.fog = false;
                break;
            case JELevelOfDetailObject.LODLevels.Low:
                QualitySettings.lodBias = 0.1f;
                RenderSettings.fog = false;
                break;
        }

	    // The quality settings above are applied even when no manager exists in the scene.
	    if (detailManager == null)
		    return;

	    List<JELevelOfDetailObject.LevelObjectOrTrigger> detailsToActivate;
	    if (detailManager.dictDetails.TryGetValue(details, out detailsToActivate)) {
            foreach (JELevelOfDetailObject.LevelObjectOrTrigger detail in detailsToActivate) {
                Activate(detail);
            }
	    }
    }

    public static void Reset(JELevelOfDetailObject.LODLevels details) {
	    if (detailManager == null)
		    return;

	    List<JELevelOfDetailObject.LevelObjectOrTrigger> detailsToReset;
		if (detailManager.dictDetails.TryGetValue(details, out detailsToReset)) {
            foreach (JELevelOfDetailObject.LevelObjectOrTrigger detail in detailsToReset) {
                Reset(detail);
            }
	    }
    }

    /// <summary>
    /// Fires the trigger and shows the object; either part may be left empty.
    /// </summary>
    public static void Activate(JELevelOfDetailObject.LevelObjectOrTrigger trigger) {
        if (trigger.onTrigger != null) {
            trigger.onTrigger.Trigger();
        }
        if (trigger.triggerObject != null) {
            trigger.triggerObject.SetActive(true);
        }
    }

    /// <summary>
    /// Undoes Activate for one entry by resetting the trigger at once and hiding the object.
    /// </summary>
    public static void Reset(JELevelOfDetailObject.LevelObjectOrTrigger trigger) {
        if (trigger.onTrigger != null) {
            trigger.onTrigger.ResetInstant(false);
        }
        if (trigger.triggerObject != null) {
            trigger.triggerObject.SetActive(false);
        }
    }

    public static void Add(JELevelOfDetailObject newObject) {
		// Registering the same object twice is ignored, so its reactions are not duplicated.
		if (detailManager == null || detailManager.detailObjects == null || detailManager.detailObjects.Contains(newObject))
		   return;
	    
		detailManager.detailObjects.Add(newObject);

	    foreach (JELevelOfDetailObject.LevelObjectOrTrigger objectInfo in newObject.reactions) {
		    List<JELevelOfDetailObject.LevelObjectOrTrigger> objList;
		    if(!detailManager.dictDetails.TryGetValue(objectInfo.lodLevel, out objList)) {
			    objList = new List<JELevelOfDetailObject.LevelObjectOrTrigger>();
			    detailManager.dictDetails.Add(objectInfo.lodLevel, objList);
		    }
		    objList.Add(objectInfo);
	    }
	    // Each registration re-applies defaultLOD to every registered reaction, so new objects
	    // start in the matching state.
	    SetDetailLevel(detailManager.defaultLOD);
    }

    void Awake() {
	    detailManager = this;
		Debug.Log( gameObject.name + " has started the JELevelOfDetailManager");

	    // With overwrite on, defaultLOD keeps its inspector value; otherwise it takes the stored
	    // level, which Add then applies.
	    if (overwriteLastLODLevelWithDefault)
		    return;

	    defaultLOD = GetSetLODLevel(defaultLOD);
    }

    public static JELevelOfDetailObject.LODLevels GetSetLODLevel(JELevelOfDetailObject.LODLevels defaultLOD) {
		
		// This only reads: it returns the stored index, or defaultLOD's index when none is stored.
		int level = Assets.Scripts.System.Security.JEDataAccess.GetInt("CurrentLOD", (int)defaultLOD);

        System.Array allValues = System.Enum.GetValues(typeof(JELevelOfDetailObject.LODLevels));
        // The index maps to the enum position, so a stored 2 gives Medium and a stored 7 is out of
        // range and returns defaultLOD.
        if (level < allValues.Length) {
            Debug.Log("JELevelOfDetailManager changed to last detail setting " + allValues.GetValue(level));
			return (JELevelOfDetailObject.LODLevels) allValues.GetValue(level);
        }
		return defaultLOD;
    }

}
