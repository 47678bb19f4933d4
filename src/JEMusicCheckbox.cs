/*
 * Toggles music between a preset volume and silence on click, showing the state through a check
 * sprite.
 */
using UnityEngine;

public class JEMusicCheckbox : MonoBehaviour 
{
	public UISprite checkSprite;
    public float musicLevelOnEnable = 0.35f;

    bool lastChecked = true;

    void changeStatus(bool status) {

        lastChecked = status;
        
        if (checkSprite != null) {
            checkSprite.enabled = status;
        }
    }

    void OnClick() {
        lastChecked = !lastChecked;
        changeStatus(lastChecked);

        if (lastChecked) {
            NGUITools.musicVolume = musicLevelOnEnable;
        } else {
            NGUITools.musicVolume = 0f;
        }

        // Switching the fade object off and on makes Unity call its OnDisable and OnEnable again
        // after the volume change.
        if (JESoundClipFade.track1Fade != null) {
            JESoundClipFade.track1Fade.gameObject.SetActive(false);
            JESoundClipFade.track1Fade.gameObject.SetActive(true);
        }
    }

    void Start() {
        // The initial state comes from the current music volume: zero or below shows unchecked.
        if (NGUITools.musicVolume <= 0) {
            changeStatus(false);
        } else {
            changeStatus(true);
        }
    }
	
    /// <summary>
    /// Re-applies the state every frame to keep the sprite matched to lastChecked.
    /// </summary>
    void Update() {
        changeStatus(lastChecked);
    }
}
