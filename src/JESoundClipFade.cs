/*
 * Cross-fades music: on enable track2 starts and each frame the static track1 and track2 take
 * volumes from their curves at the elapsed time. Once time passes both curves' total times, the
 * object deactivates, stops the old track1 unless it is track2, and makes track2 the static track1
 * for the next fade.
 */
using UnityEngine;

public class JESoundClipFade : MonoBehaviour 
{
	public static JESoundClipFade track1Fade;
	public static JESoundClip track1; 
	public JESoundClip track2;
	public float time = 0.0f;

	private float curve1TotalTime;
	private float curve2TotalTime;

	public AnimationCurve track1Curve = new AnimationCurve(
		new Keyframe(0.0f, 1.0f),
		new Keyframe(0.5f, 0.5f),
		new Keyframe(1.0f, 0.0f));
	public AnimationCurve track2Curve = new AnimationCurve(
		new Keyframe(0.0f, 0.0f),
		new Keyframe(0.5f, 0.5f),
		new Keyframe(1.0f, 1.0f));

	void Start()
	{

	}
	void OnEnable()
	{
		time = 0.0f;
		curve1TotalTime = track1Curve.AnimationCurveTotalTime();
		curve2TotalTime = track2Curve.AnimationCurveTotalTime();
		track2.PlayClip();

		// track1 is null until a fade has finished, so the first fade only raises track2.
		if(track1 != null)
			track1.UpdateClip(track1Curve.Evaluate(time));
		track2.UpdateClip(track2Curve.Evaluate(time));
	}
	void Update () 
	{
		if(curve2TotalTime < time && curve1TotalTime < time)
		{
			gameObject.SetActive(false);
			if(track1 != null && track1 != track2)
				track1.StopClip();
			track1 = track2;
			track1Fade = this;
		}
		if(track1 != null)
			track1.UpdateClip(track1Curve.Evaluate(time));
		track2.UpdateClip(track2Curve.Evaluate(time));
		time += Time.deltaTime;
	}
}
