/*
 * Once at start, sets the playback speed of one named clip on this object's Animation component.
 */
using UnityEngine;

public class AnimationSpeed : MonoBehaviour {

	public AnimationClip  clipToChange;
	public float speed  = 1;

	void Start () {
		Animation anim = GetComponent <Animation>();
		if(anim == null)
			return;
		AnimationState state = anim[ clipToChange.name ];
		if(state != null)
			state.speed = speed;
	}

}
