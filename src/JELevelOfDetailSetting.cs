using UnityEngine;

public class JELevelOfDetailSetting : MonoBehaviour {

	public JELevelOfDetailObject.LODLevels level = JELevelOfDetailObject.LODLevels.Low;

    /// <summary>
    /// Applies its level each time it is enabled.
    /// </summary>
    void OnEnable() {
        JELevelOfDetailManager.SetDetailLevel(level);
    }

    public void Update()
    {
        // Disables itself on the first frame after being enabled, so each enabling applies the
        // level once.
        gameObject.SetActive(false); // currently due to naming platform problems selectable from the outside - can be disabled and not more enabled
    }
}
