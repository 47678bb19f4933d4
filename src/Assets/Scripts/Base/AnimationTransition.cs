using UnityEngine;

namespace Assets.Scripts.Base {
    public class AnimationTransition {
    	public string name;
    	
    	public enum Transitions {
    		Idle,
    		Walking,
    		Attack,
    		Eating,
    		TakingDamage,
    		Rushing,
    		PreRush,
    		Special1,
    		Special2,
    		Special3,
    		Special4,
    		Special5,
    		Stun,
    		StunElectric,
    		Birth,
    		Running
    	}
    	
    	/// <summary>
    	/// The name is read from the state before the null check, so a missing state throws there
    	/// and the error log is never reached.
    	/// </summary>
    	public AnimationTransition(Transitions transitionType, AnimationState animation, float duration = 1.0f, float transitionIn = 0.1f) {
    		animationState = animation;
    		name = animation.name;
    		
    		if (animationState == null) {
    			Debug.LogError(transitionType + " animation not set");
    		}
    		
    		this.transitionType = transitionType;
    		this.transitionIn = transitionIn;
    		
    		SetDuration(duration);
    	}
    
    	//should make these private and require the animation manager to interact with it
    	//can setup a getter and accesibility check on the getter
    	
    	public AnimationState animationState;
    	public Transitions transitionType;
    	
    	public float clipDuration;
    	public float transitionIn;
    	private bool hasBeenModified;
    	private float originalDuration;
    	private float originalSpeed;
    	
    	public void RevertDuration() {
    		if (hasBeenModified) {
    			SetDuration(originalDuration);
    			hasBeenModified = false;
    		}
    	}
    	
    	/// <summary>
    	/// shorten or extend the length of the animation.
    	/// </summary>
    	/// <param name='factor'>
    	/// factor in terms of duration. .5 will make it twice as fast
    	/// </param>
    	public void ModifyDuration(float factor) {
    		if (!hasBeenModified) {
    			// Originals are captured only on the first change, so repeated factors scale from
    			// the unmodified duration, not from each other.
    			originalDuration = clipDuration;
    			originalSpeed = animationState.speed;
    			hasBeenModified = true;
    		}
    		
    		if (Mathf.Abs(factor) <= .01f) {
    			animationState.speed = 0f;
    		} else {
    			SetDuration(originalDuration / factor);
    		}
    	}
    
    	/// <summary>
    	/// Speed is clip length over target duration, e.g. a 2 s clip set to 0.5 s plays at speed
    	/// 4; duration must not be zero.
    	/// </summary>
    	public void SetDuration(float duration) {
    		clipDuration = duration;
    		animationState.speed = animationState.length / duration;
    	}
    
    	// time passed since the animation started playing 
    	public float runningTime = 0.0f;
    	public bool completed = true;
    	
    	private bool playOnce = true;
    	
    	public void Update() {
    		runningTime += Time.deltaTime;
    
    		if (runningTime > clipDuration) {
    			completed = true;
    		}
    	}
    	
    	public bool PlayTransition(Animation animation, float previousTransitionOut)
    	{	
    		float timeRemaining = clipDuration - runningTime;
    		//rest the running time
    		runningTime = -previousTransitionOut;
    		
    		//start the transition timer 
    		completed = false;
    		
    		//cross fade according to this clips transitionIn and previousTransitionOut
    		//using transitionIn only will create icicle like pauses between transitions
    		float transitionBetween = Mathf.Max(previousTransitionOut + transitionIn, Mathf.Min(timeRemaining, previousTransitionOut + transitionIn));
    		animation.CrossFade(name, transitionBetween);
    
    		return true;
    	}	
    }
}
