/*
 * At Awake, the binder registers in JEChallange.achievementGUIs under its achievement, and then
 * shows that achievement's state. SetCompleted fires onComplete, shows "Complete" and fills the
 * slider. SetProgress hides that label and shows a count and fraction instead. SetFirstComplete
 * fires onCompleteOnce.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.System.Common;

public class JEGUIAchievementBinder : MonoBehaviour
{
	public JEAchievementManager.Achievements achievement;
	
	public OnTriggerInteraction onComplete;
	public OnTriggerInteraction onCompleteOnce;
	public UILabel completed;

	public UILabel progress;
	public UISlider progressSlider;

	void Awake()
	{
		// The last binder to wake for an achievement replaces any earlier one in achievementGUIs.
		if (JEChallange.achievementGUIs.Remove(achievement))
		{
            Debug.Log("Removed achievement " + achievement + " in " + gameObject.name);
		}
        Debug.Log("Added Achievement" + achievement + " at " + gameObject.name);
		JEChallange.achievementGUIs.Add(achievement, this);
	}

	public void SetFirstComplete()
	{
        onCompleteOnce.Trigger();
	}

	public void SetCompleted()
	{
		onComplete.Trigger();

		// Each display part is optional and is skipped when unassigned.
		if (completed != null)
		{
			completed.text = "Complete";
			completed.gameObject.SetActive(true);
		}

		if (progress != null)
		{
			progress.text = string.Empty;
			progress.gameObject.SetActive(false);
		}

		if (progressSlider != null)
		{
			// Fills the slider; numberOfSteps stays as SetProgress last set it.
			progressSlider.sliderValue = 1;
		}
	}

	/// <summary>
	/// total must be above zero. With 0, the slider value is NaN or infinity.
	/// Example: 3 of 4 gives the text "3/4" and a value of 0.75 over the 5 steps 0 to 4.
	/// </summary>
	public void SetProgress(int current, int total)
	{
        if (completed != null)
        {
            completed.text = string.Empty;
            completed.gameObject.SetActive(false);
        }

        if (progress != null)
        {
            progress.text = current + "/" + total;
            progress.gameObject.SetActive(true);
        }

        if (progressSlider != null)
        {
            progressSlider.numberOfSteps = total + 1;
            progressSlider.sliderValue = ((float)current / total);
        }
	}
}
