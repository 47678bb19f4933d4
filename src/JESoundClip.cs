/*
 * Plays a clip through the assigned AudioSource at the NGUI sound volume or, with none set,
 * through NGUITools.PlaySound, keeping the returned source for later volume, state and stop calls.
 * With disableOnComplete, playing activates the object and Update deactivates it once a played
 * clip stops.
 */
using UnityEngine;

public class JESoundClip : MonoBehaviour
{

	public AudioClip clip;
	public AudioSource audioSource;
	public bool playOnAwake = false;
	[HideInInspector]
	public bool disableOnComplete = false;
	private bool hasBeenPlayed;

	void OnEnable()
	{
		hasBeenPlayed = false;
		if(playOnAwake == true)
		{
			InternalPlayClip();
		}
	}
	public void InternalPlayClip () 
	{
		if(disableOnComplete) gameObject.SetActive(true);
		if( audioSource == null )
		{
			audioSource = NGUITools.PlaySound(clip);
		}
		else
		{
			audioSource.volume = NGUITools.soundVolume;
			audioSource.Play();
		}
		hasBeenPlayed = true;
	}

	void Update()
	{
		if(disableOnComplete && hasBeenPlayed && Playing == false) gameObject.SetActive(false);
	}

	public void UpdateClip(float volume)
	{
		// Scales by the music volume, not the sound volume used when playing: a volume of 0.5 with
		// music volume 0.8 gives 0.4.
		audioSource.volume = volume * NGUITools.musicVolume;
	}

	public bool Playing
	{
		get { return audioSource.isPlaying; }
	}

	public void StopClip()
	{
		audioSource.Stop();
	}
}

public static class ExtensionJESoundClip
{
	public static void PlayClip(this JESoundClip soundClip)
	{
		if( soundClip == null ) return;
		soundClip.InternalPlayClip();
	}
}
