/*
 * Shows or hides objectsToHide to match JEHideSceneObject.ActiveState, following its changes while
 * enabled.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class JEHideManager : MonoBehaviour 
{
    public GameObject[] objectsToHide;
    private bool currentState;
	
    void OnEnable()
    {
        // currentState is seeded opposite to ActiveState, so the StatusChanged call below passes
        // the equality guard and applies the current state.
        currentState = !JEHideSceneObject.ActiveState;
        JEHideSceneObject.OnStateChanged += StatusChanged;
        StatusChanged(!currentState);
    }

    private void OnDisable()
    {
        JEHideSceneObject.OnStateChanged -= StatusChanged;
    }

    public void StatusChanged(bool active)
    {
        if (active == currentState) return;
        currentState = active;
        if (objectsToHide != null)
        {
            foreach (var toHide in objectsToHide)
            {
                toHide.SetActive(active);
            }
        }
    }
}
