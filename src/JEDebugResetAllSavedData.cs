/*
 * On enable, deletes every PlayerPrefs key, saves, and reloads the current scene.
 */
using UnityEngine;

public class JEDebugResetAllSavedData : MonoBehaviour 
{
    void OnEnable () 
    {
        Debug.LogError("Deleting All Saved Data!" + gameObject.name);
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        Application.LoadLevel(Application.loadedLevelName);
    }
}
