/*
 * When enabled, sets the static ActiveState from state, which calls every OnStateChanged
 * subscriber, and then deactivates its own object.
 */
using UnityEngine;

public class JEHideSceneObject : MonoBehaviour 
{
    public enum State
    {
        Show,
        Hide
    }

    public delegate void NotificationStatus(bool active);
    
    private static bool _activeState = true;
    public static bool ActiveState
    {
        get { return _activeState; }
        set
        {
            _activeState = value;
            // Listeners are notified on every set, even when the value is unchanged.
            if (OnStateChanged != null)
            {
                OnStateChanged(value);
            }
        }
    }

    public State state;
    public static NotificationStatus OnStateChanged;

	void OnEnable () 
    {
        if (state == State.Show) ActiveState = true;
        else ActiveState = false;
	    gameObject.SetActive(false);
	}
}
