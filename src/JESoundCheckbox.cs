/*
 * Toggles sound effects between a preset volume and silence on click, with a check sprite showing
 * the state.
 */
using UnityEngine;

public class JESoundCheckbox : MonoBehaviour 
{
	public UISprite checkSprite;
    public float soundLevelOnEnable = 0.5f;

    bool lastChecked = true;

    void changeStatus(bool status) {

        lastChecked = status;
        
        if (checkSprite != null) {
            checkSprite.enabled = status;
        }
    }

    void Start() {
        if (NGUITools.soundVolume <= 0) {
            changeStatus(false);
        } else {
            changeStatus(true);
        }
    }

    /// <summary>
    /// Re-reads the volume each time it is enabled, so a change made with the menu's sound slider
    /// shows when the checkbox reappears.
    /// </summary>
    void OnEnable() {
        if (NGUITools.soundVolume <= 0) {
            changeStatus(false);
        } else {
            changeStatus(true);
        }
    }

    void OnClick() {
        lastChecked = !lastChecked;
        changeStatus(lastChecked);

        if (lastChecked) {
            NGUITools.soundVolume = soundLevelOnEnable;
        } else {
            NGUITools.soundVolume = 0f;
        }
    }
	
    /// <summary>
    /// Re-applies lastChecked every frame to keep the sprite in step.
    /// </summary>
    void Update() {
        changeStatus(lastChecked);
    }
}
