/*
 * Watches the average frame rate over fixed windows and steps the graphics down when it falls
 * short. Update adds up time and frames, and once a window exceeds detectionDuration it computes
 * the average and flags a drop. It then applies the change at once or, when confirmLoweringSetting
 * is assigned, waits for that button, whose click runs DecreaseResolution or NotificationStatus
 * depending on loweringResolution. Both handlers clear the counters and hasDetected, so measuring
 * starts over. Each window also updates the static useHats and spawn-limit flags, while the LOD
 * and resolution levels themselves live in JELevelOfDetailManager and JESystemSettings.
 */
using UnityEngine;

public class JEAutoAdaptiveQualitySettings : MonoBehaviour {

    [Range(1.0f, 100.0f)]
	public float detectionDuration = 10f;
    [Range(0.0f, 100.0f)]
	public float fpsLowerThreshold = 30f;
    [Range(0.0f, 100.0f)]
	public float fpsMediumSpawnSystemThreshold = 30f;
    [Range(0.0f, 100.0f)]
	public float fpsSmallSpawnSystemThreshold = 20f;
    [Range(0.0f, 100.0f)]
	public float fpsLowerResolutionThreshold = 15f;
    [Range(0.0f, 100.0f)]
	public float fpsLowerHatsThreshold = 30f;

    public bool useRemoveExtraItems = true;
    public bool useChangeSetting = true;
    public bool continousDetection = true;

    public OnTriggerInteraction systemWantsToLowerTheGraphics;
    public OnTriggerInteraction systemHasLoweredTheGraphics;
    public OnTriggerInteraction lowestSettingNotFastEnough;
    public OnTriggerInteraction fpsIsOkAgain;

    public ButtonClicked confirmLoweringSetting;
	
    /// <summary>
    /// Static, so they can be read without a reference; each is true only while the LOD is Low and
    /// the average is below its matching threshold.
    /// </summary>
    public static bool limitSpawnSystemsSmall = false; 
    public static bool limitSpawnSystemsMedium = false; 
    
    public static bool useHats = true;
	
	/// <summary>
	/// Frame-rate window accumulators, cleared at the end of each window and by every handler.
	/// </summary>
	float totalTime = 0;
    int totalFrames = 0;
    /// <summary>
    /// Chooses which of the two button handlers acts on the next confirmation; each handler returns
    /// early when this flag does not match it.
    /// </summary>
    bool loweringResolution;
	/// <summary>
	/// Set when a drop is flagged; it blocks new detections until a handler runs or the rate rises
	/// above fpsLowerThreshold.
	/// </summary>
	bool hasDetected = false;

	void Start () {
        if (confirmLoweringSetting != null)
        {
            // Both handlers hang on the same click, and the loweringResolution check in each lets
            // exactly one of them act.
            confirmLoweringSetting.OnFullButtonClick += new ButtonClicked.NotificationStatus(NotificationStatus);
            confirmLoweringSetting.OnFullButtonClick += new ButtonClicked.NotificationStatus(DecreaseResolution);
        }
    }

    // change resolution level
    void DecreaseResolution(ButtonClicked sender, bool Clicked) {

        if (!loweringResolution)
            return;

        totalTime = 0f;
        totalFrames = 0;
        hasDetected = false;

        // Already at the smallest resolution, so this reports that nothing lower is left and keeps
        // the component running.
        if (JESystemSettings.currentScreenRes == JESystemSettings.JEResolutionLevel.small) {
            lowestSettingNotFastEnough.Trigger();
            return;
        }

        JESystemSettings.currentScreenRes--;
        systemHasLoweredTheGraphics.Trigger();

        if (!continousDetection) {
            this.enabled = false;
        }
    }

    void NotificationStatus(ButtonClicked sender, bool Clicked) {
        if (loweringResolution)
            return;

        totalTime = 0f;
        totalFrames = 0;
        hasDetected = false;

        // GetSetLODLevel returns the stored level and falls back to High only when nothing is
        // stored.
        JELevelOfDetailObject.LODLevels curLOD = JELevelOfDetailManager.GetSetLODLevel(JELevelOfDetailObject.LODLevels.High);
        // Low is the last enum value, so nothing lower exists and the component stops adapting.
        if (curLOD == JELevelOfDetailObject.LODLevels.Low) {
            lowestSettingNotFastEnough.Trigger();
            this.enabled = false;
            return;
        }
        // Enum values grow as detail drops, so High (1) becomes Medium (2).
        curLOD++;
        JELevelOfDetailManager.SetDetailLevel(curLOD);
        systemHasLoweredTheGraphics.Trigger();

        if (!continousDetection) {
            this.enabled = false;
        }
    }

    void IncreaseDetail(ButtonClicked sender, bool Clicked) {

        totalTime = 0f;
        totalFrames = 0;
        hasDetected = false;

        // At High, detail is not raised to Ultra; instead the resolution level goes up unless it
        // is already pixelPerfect.
        JELevelOfDetailObject.LODLevels curLOD = JELevelOfDetailManager.GetSetLODLevel(JELevelOfDetailObject.LODLevels.High);
        if (curLOD == JELevelOfDetailObject.LODLevels.High) {
            if (JESystemSettings.currentScreenRes != JESystemSettings.JEResolutionLevel.pixelPerfect) {
                JESystemSettings.currentScreenRes++;
            }
            return;
        }
        curLOD--;
        JELevelOfDetailManager.SetDetailLevel(curLOD);

        if (!continousDetection) {
            this.enabled = false;
        }
    }
	
	void Update ( ) {
		totalTime += Time.deltaTime;
		totalFrames++;

        // case let time frame is changed during run time
        if (totalTime > detectionDuration) {

            JELevelOfDetailObject.LODLevels curLOD = JELevelOfDetailManager.GetSetLODLevel(JELevelOfDetailObject.LODLevels.High);
            // Example: 290 frames over 10.05 s gives about 28.9 FPS, which is below the default
            // lower threshold of 30.
            float averageFPS = totalFrames / totalTime;

            // draw the line
            if (!hasDetected && useChangeSetting && (fpsLowerThreshold > averageFPS || fpsLowerResolutionThreshold > averageFPS)) {

                // Resolution is tried first, and only for a very low rate on a screen wider than
                // 1280 pixels that is not already at the smallest level; otherwise the LOD is
                // lowered if it is above Low.
                if (fpsLowerResolutionThreshold > averageFPS && Screen.currentResolution.width > 1280 && JESystemSettings.currentScreenRes != JESystemSettings.JEResolutionLevel.small) {

                    hasDetected = true;
                    systemWantsToLowerTheGraphics.Trigger();

                    loweringResolution = true;
                    // Without a confirm button the change is applied right away, passing a null
                    // sender.
                    if (confirmLoweringSetting == null) DecreaseResolution(null, true);

                } else if (fpsLowerThreshold > averageFPS && curLOD != JELevelOfDetailObject.LODLevels.Low) {

                    hasDetected = true;
                    systemWantsToLowerTheGraphics.Trigger();

                    loweringResolution = false;
                    if (confirmLoweringSetting == null) NotificationStatus(null, true);
					
				}
			} else {
				// Reached whenever no new drop is flagged, so fpsIsOkAgain fires at the end of
				// every window above the threshold; a rate exactly equal to it changes nothing.
				if(fpsLowerThreshold < averageFPS){
					
					fpsIsOkAgain.Trigger();
					
					hasDetected = false;
				}
			}

            // Example with the defaults: 25 FPS turns hats off and 31 FPS turns them back on.
            if (useRemoveExtraItems && fpsLowerHatsThreshold > averageFPS) {
                useHats = false;
            } else {
                useHats = true;
            }

            if (curLOD == JELevelOfDetailObject.LODLevels.Low) {
                if (fpsSmallSpawnSystemThreshold > averageFPS) {
                    limitSpawnSystemsSmall = true;
                } else {
                    limitSpawnSystemsSmall = false;
                }
					 
                if (fpsMediumSpawnSystemThreshold > averageFPS) {
                    limitSpawnSystemsMedium = true;
                } else {
                    limitSpawnSystemsMedium = false;
                }
            } else {
                limitSpawnSystemsSmall = false;
                limitSpawnSystemsMedium = false;
            }
         
		    // Starts a fresh window, so an average never spans more than one window.
		    totalTime = 0;
		    totalFrames = 0;
	    }
	}
}
