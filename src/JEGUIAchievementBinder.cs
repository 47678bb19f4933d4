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

	/// <summary>
	/// Keeps one binder per achievement. The most recently awakened binder replaces any earlier
	/// one.
	/// </summary>
	void Awake()
	{
		if (JEChallange.achievementGUIs.Remove(achievement))
		{
            Debug.Log("Removed achievement " + achievement + " in " + gameObject.name);
		}
        Debug.Log("Added Achievement" + achievement + " at " + gameObject.name);
		JEChallange.achievementGUIs.Add(achievement, this);
	}

	/// <summary>
	/// onCompleteOnce must be assigned, because unlike the labels it is not null-checked.
	/// </summary>
	public void SetFirstComplete()
	{
        onCompleteOnce.Trigger();
	}

	public void SetCompleted()
	{
		onComplete.Trigger();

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
			progressSlider.sliderValue = 1;
		}
	}

	/// <summary>
	/// total must be above zero. With 0, the slider gets 0 steps and a value of NaN or infinity.
	/// Example: 3 of 4 gives the text "3/4" and a value of 0.75 over 4 steps.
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
            progressSlider.numberOfSteps = total;
            progressSlider.sliderValue = ((float)current / (float)total);
        }
	}
}
