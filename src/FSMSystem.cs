using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps states with unique IDs. The first state added becomes the current state.
/// </summary>
public class FSMSystem
{
	private List<FSMState> states;
	public FSMFrameActions frameActions = new FSMFrameActions();
    #region Storage


    /// <summary>
    /// The ID of the current state
    /// </summary>
    private StateID currentStateID;
	/// <summary>
	/// The current state
	/// </summary>
	private FSMState currentState;
	/// <summary>
    /// The ID of the current state
    /// </summary>
    public StateID CurrentStateID {
        get { return currentStateID; }
    }
	public FSMState CurrentState {
		get { return currentState; }
	}
    #endregion 
    #region Constructors

	private FSMState lastState;

	public FSMState LastState
	{
		get{ return lastState; }
	}

    /// <summary>
    /// FSMSystem constructor method
    /// </summary>
	public FSMSystem() {
		states = new List<FSMState> ();
	}
	#endregion

	#region State Management
	/// <summary> This method places new states inside the FSM <br></br>
	/// Prior checks are performed to ensure that the state being added is not: <br></br>
	/// a.) Null <br></br>
	/// b.) Already inside the map <br></br>
	/// Debug Errors are produced in case any of the above conditions are  
	/// violated. </summary>
	/// <param name="s">The state going to be added. </param>
	public void AddState(FSMState s){
		// If the state being passed in is null, then produce an appropriate error report. 
		if (s == null) {
			Debug.LogError ("FSM ERROR: Null reference is not allowed");
			return;
		}
		// If the state space is empty, then make add a new state as specified in the argument 
		if( states.Count == 0){
			// The first state becomes current without DoBeforeEntering being called.
			states.Add(s);
			currentState = s;
			currentStateID = s.ID;
			return;
		}

		//Do not allow adding two states with the same ID
		foreach (FSMState state in states) {
			if(state.ID == s.ID) {
				Debug.LogError("FSM ERROR: Impossible to add state " + s.ID.ToString() + " because state has already been added");
				return;
			}
		}
		states.Add(s);
	}

	/// <summary>
	/// This method removes state from inside the FSM id </summary>
	/// <param name="id">The ID of the state going to be removed. </param>
	public void DeleteState(StateID id){

		// Check for NullState before deleting
		if (id == StateID.NullState) {
			Debug.LogError ("FSM ERROR: NullStateID is not allowed for a real state");
			return;
		}

		// Search the List and delete the state if it's inside it
		foreach (FSMState state in states) {
			// Removing inside the foreach is fine because the loop returns at once. The current
			// state is not changed by a delete.
			if(state.ID == id) {
				states.Remove(state);
				return;
			}
		}
		Debug.LogError ("FSM ERROR: Impossible to delete state " + id.ToString() + ". It was not on the list of states");
	}

	/// <summary>
    /// This method is used to set the current state depending on a transition
    /// The current state is changed only if there's a state defined for the pair (CurrentStateID, t)
    /// </summary>
    public void PerformTransition(Transition trans) {

		if (trans == Transition.NullTransition) {
			Debug.LogError ("FSM ERROR: NullTransition is not allowed for a real transition");
			return;
		}

		// Check the current state before you do the transition 
		StateID id = currentState.GetOutputState(trans);
		if (id == StateID.NullState) {
			Debug.LogError ("FSM ERROR: State " + currentStateID.ToString() + " does not have a target state " 
			                +" for transition " + trans.ToString());
			return;
		}
		
		// Update the currentStateID and currentState		
		currentStateID = id;
		foreach (FSMState state in states) {
			if (state.ID == currentStateID) {
				// Call the Exit action of the old state and the Entry Action of the new state 
				currentState.DoBeforeLeaving(); 
				currentState = state; 
				currentState.DoBeforeEntering(); 
				break; 
			}
		} 
	}
	#endregion
}
