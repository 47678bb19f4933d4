/*
 * Wave goal that counts down from time to zero, or up from zero to past time. When it finishes it
 * fires onComplete, hides its pooled GUI and disables itself. Reset takes a label prefab from the
 * pool, puts it under the anchor, points its follow script at a target and restarts the clock;
 * Start calls Reset. On each unpaused frame, Update advances the clock, formats it as minutes and
 * seconds, and writes it to the label and the world text, coloured by the fraction of time left.
 */
using UnityEngine;

using Assets.Scripts.System.Common;
using Assets.Scripts.GUI.NGUI;

public class SniperHUDTimer : JEWaveManager.WaveGoalBehaviour
{
	public enum TimeDirection
	{
		CountUp,
		CountDown
	}

	public TimeDirection timeDir = TimeDirection.CountDown;
	public float time;
	private float cTime;
	public bool displayZero = true;
	public JEFollowTarget.Screenlocation outOfScreenLock;
	public Globals.TimeFormat timeFormat;
	public GameObject prefabGUI;
	public GameObject prefabGUITarget;
	public GameObject targetAnchor;
	public GameObject combineTextGraphics;
	public UILabel combineText;
	public JETextDisplay worldText;

	public string textBeforeTimer;
	public string textAfterTimer;
	public OnTriggerInteraction onComplete;
	public Color[] textColor = { Color.green, Color.yellow, Color.red };

	public GameObject prefab;
	private string lastText = string.Empty;
	private bool completed = false;

	public override void Reset()
	{
		completed = false;

		if (prefabGUI != null)
		{
            if (prefab != null)
                prefab.SetActive(false);

            // The previous pooled instance is hidden before a new one is taken, so calling Reset
            // again leaves only one visible.
            prefab = JERecyclePool.Create(prefabGUI, Vector3.zero, Quaternion.Euler(Vector3.zero), -1);

			if (targetAnchor == null)
				targetAnchor = JECameraManager.GUIAnchor;
				
			prefab.transform.parent = targetAnchor.transform;
			prefab.transform.localPosition = Vector3.zero;
			prefab.transform.localScale = Vector3.one;

			UILabel[] labels = prefab.GetComponentsInChildren<UILabel>(true);
			// The first UILabel in the spawned prefab, counting inactive children, becomes the
			// text target, so the prefab must contain at least one label.
			combineText = labels[0];

			JEFollowTarget[] followScripts = prefab.GetComponentsInChildren<JEFollowTarget>(true);
			if (followScripts != null && followScripts.Length > 0)
				if (prefabGUITarget != null)
				{
					JEFollowTarget followScript = followScripts[0];
						
					followScript.outOfScreenLock = outOfScreenLock;
					followScript.target = prefabGUITarget.transform;
				}
		}

		if (combineTextGraphics != null)
		{
			// The anchor may have been filled in from GUIAnchor above, but that only happens when
			// prefabGUI is set.
			if (targetAnchor == null)
				throw new UnityException("Missing targetAnchor on: " + transform.gameObject.name);

			combineTextGraphics.transform.parent = targetAnchor.transform;
			combineTextGraphics.SetActive(true);
		}

		if (combineText != null)
			combineText.enabled = true;

		if (timeDir == TimeDirection.CountDown)
			cTime = time;
		else
			cTime = 0.0f;

		lastText = string.Empty;
	}

	public override bool IsComplete
	{
		get
		{
			return completed;
		}
    }

	void Start()
	{
		Reset();
	}

	void Completed()
	{
		completed = true;
		if (onComplete != null)
			onComplete.OnTrigger();
		if (prefab != null)
			prefab.SetActive(false);
		// Disabling the component stops Update, so the clock freezes and Completed is not reached
		// again.
		enabled = false;

	}

	void Update()
	{
		if (JEEnginePause.SystemPaused)
			return;

		if (timeDir == TimeDirection.CountDown)
		{
			cTime -= Time.deltaTime;
			if (cTime <= 0.0f)
			{
				Completed();
			}
		}

		if (timeDir == TimeDirection.CountUp)
		{
			cTime += Time.deltaTime;
			// Counting up ends only when the clock is strictly past time, whereas counting down
			// ends at zero or below.
			if (cTime > time)
			{
				Completed();
			}
		}

		// Example: a clock of 75.4 gives minutes 1 and seconds 15, so the minutes part is written
		// because minutes is above zero. With under a minute, the minutes part appears only in
		// MM_SS format.
		int minutes = (int)(cTime / 60.0f);
		int seconds = (int)(cTime - minutes * 60);

		string displayText = string.Empty;
		if (minutes > 0 || timeFormat == Globals.TimeFormat.MM_SS)
			displayText = minutes.ToString().ExtendWithZerosFirst(2) + ":";

		if (timeFormat == Globals.TimeFormat.MM_SS || timeFormat == Globals.TimeFormat.SS)
			displayText += seconds.ToString().ExtendWithZerosFirst(2);
		else
			displayText += seconds.ToString();

		// With displayZero off, frames that would show zero minutes and zero seconds return early,
		// so the label keeps its last text.
		if (seconds == 0 && minutes == 0 && !displayZero)
			return;

		float fullTime = time;
		float leftTime = cTime;

		// Hiding zero shifts both values down by one second. Example: time 10 and clock 5.5 give a
		// colour fraction of 4.5 / 9 = 0.5.
		if (!displayZero)
		{
			fullTime--;
			leftTime--;
		}

		if (combineText != null)
        {
			combineText.text = textBeforeTimer + displayText + textAfterTimer;
			combineText.color = Globals.InterpolateColors(leftTime / fullTime, textColor);
        }

		// The world text gets a new entry only when the formatted string changes, which is about
		// once per displayed second.
		if (worldText != null && worldText.hudText != null && lastText != displayText)
		{
			lastText = displayText;
			worldText.hudText.Add(displayText, Globals.InterpolateColors(leftTime / fullTime, textColor));
		}
	}
}
