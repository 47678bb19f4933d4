/*
 * Binds the options sliders to their settings. Start sets each slider from the current value and
 * registers a change handler that writes new values back. The graphics and screen-size sliders map
 * enum indexes to positions from 0 to 1, the music and sound sliders map straight to NGUI volumes,
 * and the gyro slider is stored as a rounded 0 or 1.
 */
using UnityEngine;

public class JESystemMenu : MonoBehaviour
{
    
	public UISlider musicSlider;
    public UISlider soundSlider;
    public UISlider sensitivity;
    public UISlider graphicsSetting;
    public UISlider gyroOnOff;
    public UISlider screenSize;
    
	public JESoundClipFade musicChange;

    public JELevelOfDetailObject.LODLevels defaultLOD = JELevelOfDetailObject.LODLevels.Medium;



    void Start() {

        // The mapping is reversed so Low sits on the left: with 4 steps, Ultra (0) gives 3/3 = 1
        // and Low (3) gives 0.
        graphicsSetting.value = (3f - (int) JELevelOfDetailManager.GetSetLODLevel(defaultLOD)) / (graphicsSetting.numberOfSteps - 1);
        EventDelegate.Add(graphicsSetting.onChange, OnValueChangeGraphics);

        musicSlider.value = NGUITools.musicVolume;
        EventDelegate.Add(musicSlider.onChange, OnValueChangeMusic);

        soundSlider.value = NGUITools.soundVolume;
        EventDelegate.Add(soundSlider.onChange, OnValueChangeSound);

        sensitivity.value = SniperMouse.GetSensitivity();
        EventDelegate.Add(sensitivity.onChange, OnValueChangeSensitivity);

        if (screenSize != null) {
            System.Array allValues = System.Enum.GetValues(typeof(JESystemSettings.JEResolutionLevel));
            // One slider step per resolution level.
            screenSize.numberOfSteps = allValues.Length;

            // Example: with four levels, index 2 gives 2/3, about 0.67.
            screenSize.value = (float) (int) JESystemSettings.currentScreenRes / (screenSize.numberOfSteps - 1);
            EventDelegate.Add(screenSize.onChange, OnValueChangeScreenResolution);
        }

        if (gyroOnOff != null) {
            EventDelegate.Add(gyroOnOff.onChange, OnGyroOnOff);
            // The stored gyro choice, 0 when none is saved; it is applied right after, so the
            // device matches it at startup.
            gyroOnOff.value = Assets.Scripts.System.Security.JEDataAccess.GetInt("GyroSetting", 0);

            OnGyroOnOff();
        }
    }

    private void OnGyroOnOff() {
        float gyroSetting = gyroOnOff.value;
        // Rounds the slider position, so values above 0.5 count as on.
        int newGyroSetting = Mathf.RoundToInt(gyroSetting);

        if (newGyroSetting > 0) {
            Input.gyro.enabled = true;  
        } else {
            Input.gyro.enabled = false;
        }

        Assets.Scripts.System.Security.JEDataAccess.SetInt("GyroSetting", newGyroSetting);
        SniperMouse.SetGyro(newGyroSetting != 0);
    }

    private void OnValueChangeMusic()
    {
        float newValue = musicSlider.value;

        // The fade component is turned off around the volume change and back on afterwards, so its
        // OnEnable runs with the new volume.
        if (musicChange != null) {
            musicChange.gameObject.SetActive(false);
            musicChange.enabled = false;
        }

        NGUITools.musicVolume = newValue;
        
		if (musicChange != null) {
            musicChange.enabled = true;
            musicChange.gameObject.SetActive(true);
        } else if (JESoundClipFade.track1Fade != null) {
            JESoundClipFade.track1Fade.gameObject.SetActive(false);
            JESoundClipFade.track1Fade.gameObject.SetActive(true);
        }
    }

    private void OnValueChangeSound() {
        float newValue = soundSlider.value;

        NGUITools.soundVolume = newValue;
    }

    private void OnValueChangeSensitivity() {
        float newValue = sensitivity.value;

        SniperMouse.SetSensitivity(newValue);
    }

    private void OnValueChangeScreenResolution() {
        float newValue = screenSize.value;

        // Clamped and rounded to the nearest step: with 4 levels, 0.6 * 3 = 1.8 rounds to level 2.
        JESystemSettings.currentScreenRes = (JESystemSettings.JEResolutionLevel) Mathf.RoundToInt(Mathf.Clamp01(newValue) * (screenSize.numberOfSteps - 1));
    }

    private void OnValueChangeGraphics()
    {
        float newValue = graphicsSetting.value;
        // The inverse of the Start mapping: 0.33 * 3 rounds to 1, and 3 - 1 gives Medium.
        JELevelOfDetailManager.SetDetailLevel((JELevelOfDetailObject.LODLevels)(3 - Mathf.RoundToInt(newValue * (graphicsSetting.numberOfSteps - 1))));
    }
}
