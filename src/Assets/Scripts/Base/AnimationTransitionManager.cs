/*
 * Keeps, per transition type, a list of AnimationTransition variants for one Animation and plays
 * them on request, choosing a variant at random and cross-fading into it. It tracks one active
 * transition. Update advances that transition's running time and clears it once the clip has
 * stopped and its fade-in time has passed, while MayChangeClip uses it to refuse a new clip while
 * the current one is still running. Its owner, an ActionBase, creates it lazily, updates it every
 * frame, has its activeState set by each type request, and sets objectIsDead, after which every
 * request returns false. A type must be registered with AddTransition before it can be requested.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Assets.Scripts.Base {
	public class AnimationTransitionManager {
		public AnimationTransitionManager(Animation animation) {
			this.animation = animation;
		}
		
	    // what does any object have to worry about besides, requesting a transition
	    // - could also add details about re-entrency, everything will be taken care of 
	    public bool TransitionToState(AnimationTransition.Transitions transitionType, bool instant = false, bool randomOnMultiple = true, float speedFactor = 1.0f)
	    {
	    	if (objectIsDead)
	    		return false;
			
			// Types never registered have a null slot, which is logged and refused.
			BetterList<AnimationTransition> states = transitions[(int)transitionType];
			if (states == null) {
	    		Debug.LogError(animation.gameObject.name + "tried to transition to " +
					transitionType.ToString() + " but no such transition exists");
	    		return false;
	    	}
	    	
	    	int randomIndex = 0;
	    	// Variants are picked uniformly; Unity's integer Random.Range excludes the upper
	    	// bound.
	    	if (states.size > 1) {
	    		randomIndex = Random.Range(0, states.size);
	    	}
	    	
	    	// Factors within 0.1 of 1 count as normal speed and undo an earlier change. For
	    	// example, 0.5 sets the duration to originalDuration / 0.5, double the stored length.
	    	// The change is applied even when the next check returns early.
	    	if (Mathf.Abs(speedFactor - 1.0f) > .1f) {
	    		states[randomIndex].ModifyDuration(speedFactor);
	    	} else {
	    		states[randomIndex].RevertDuration();
	    	}
	    	
	    	// Repeating the active type counts as success without restarting the clip, unless
	    	// instant forces a replay.
	    	if (!instant && ActiveStateEquals(transitionType)) {
	    		return true;
	    	}
	    	
	    	//assume that we're crouching, what happens if we're not?
	    	
	    	if (transitionType == AnimationTransition.Transitions.Eating) {
				owner.activeState = ActionBase.ActiveState.Crouching;
	    	} else {
				owner.activeState = ActionBase.ActiveState.Standing;
	    	}
	    	
			// Only a clip that actually started becomes the active transition.
			if (TransitionToState(states[randomIndex], instant))
			{
				activeTransition = states[randomIndex];
				return true;
			}
	    	
			return false;
		}
		
	    public bool TransitionToState(AnimationTransition newState, bool instant = false)
	    {
	    	if (objectIsDead)
	    		return false;
	    	
	    	// Instant requests skip the timing check and cut in at once.
	    	if (!instant && !MayChangeClip(newState.transitionIn)) {
	    		return false;
	    	}   
	    	
	    	// A zero previous fade-out makes PlayTransition restart runningTime at 0.
	    	float elapsedTransition = 0;
	    	
	    	newState.PlayTransition(animation, elapsedTransition);
	    	
	    	return true;
	    }
	    
		// update is needed to update the transition variables that need
		// to stay up to date e.g. AnimationTransition.runningTime
		// -- overkill animations to Reset on early exit, or on another transition
		public void Update() {
			if (activeTransition != null) {
				// A clip counts as finished once Unity no longer plays it and its fade-in time has
				// elapsed; until then its timer keeps advancing.
				if (!animation.IsPlaying(activeTransition.name) &&
					activeTransition.runningTime > activeTransition.transitionIn) {
					activeTransition.completed = true;
					activeTransition = null;
				} else {
					activeTransition.Update();
				}
			}
		}
	    
	    /// <summary>
	    /// Allows a change when nothing is active, when the new fade-in fits in the active clip's
	    /// remaining time, or when the active clip has completed. Example: duration 1.0 and
	    /// runningTime 0.5 leave 0.5, so a 0.1 fade-in is allowed.
	    /// </summary>
	    public bool MayChangeClip(float transitionIn) {
	    	if (activeTransition == null)
	    		return true;
			
			if (transitionIn <= activeTransition.clipDuration - activeTransition.runningTime)
				return true;
			
	    	return activeTransition.completed;
		}
		
		// Bool indicating that we should keep every transition or clear previous transitions
		// of the same type and only keep the new one
	    public void AddTransition(AnimationTransition transition, bool clearPreviousOfSameType) {
	    	// Indexed by the enum's int value into a fixed 50-slot array.
	    	BetterList<AnimationTransition> transitionsOfType = transitions[(int)transition.transitionType];
	    	
	    	
	    	if (transitionsOfType == null) {
	    		transitionsOfType = new BetterList<AnimationTransition>();
	    		transitionsOfType.Add(transition);
	    		transitions[(int)transition.transitionType] = transitionsOfType;
	    	} else {
	    		// Otherwise, a variant using the same AnimationState, matched by hash code, is
	    		// replaced and the new one moves to the end; new AnimationStates are appended.
	    		if (clearPreviousOfSameType) {
	    			transitionsOfType.Clear();
	    			transitionsOfType.Add(transition);
	    		} else {
	    			AnimationTransition currentVariation = null;
	    			int hashCode = transition.animationState.GetHashCode();
	    			for(int i = 0; i < transitionsOfType.size; i++) {
	    				if (transitionsOfType.buffer[i].animationState.GetHashCode() == hashCode) {
	    					currentVariation = transitionsOfType.buffer[i];
	    				}
	    			}
	    			
	    			if (currentVariation == null) {
	    				transitionsOfType.Add(transition);
	    			} else {
	    				transitionsOfType.Remove(currentVariation);
	    				transitionsOfType.Add(transition);
	    			}
	    		}
	    	}
	    	
	    }
	    
	    public ActionBase owner;
		public bool objectIsDead = false;
	    /// <summary>
	    /// The transition last started through a type request; null when idle.
	    /// </summary>
	    private AnimationTransition activeTransition;
	    private Animation animation;
	    
	    public string Name;
	    
	    public bool ActiveStateEquals(AnimationTransition.Transitions transitionType) {
	    	if (activeTransition == null)
	    		return false;
	    	
	    	if (activeTransition.transitionType == transitionType)
	    		return true;
	    	
	    	return false;
	    }
	    
	    //animation -> id -> [transitions]
	    private BetterList<AnimationTransition>[] transitions = new BetterList<AnimationTransition>[50];
	}
}
