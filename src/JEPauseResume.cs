using UnityEngine;

public class JEPauseResume : MonoBehaviour {

	public bool pause = true;
    public SniperScope sniperScope;

    /// <summary>
    /// Static so that a resume instance can restore the aim state saved by a pause instance.
    /// </summary>
    static bool enabledAim = false;
	// Runs on each show, so every pause switches the aim off again.
	void OnEnable () {
		if (pause)
		{
            enabledAim = sniperScope.enableAim;
            sniperScope.enableAim = false;
		}
		else
		{
            sniperScope.enableAim = enabledAim;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (pause)
		{
			JEEnginePause.SystemPaused = true;
			// Reapplied every frame so this instance keeps the pause or resume state while it
			// runs.
			Time.timeScale = 0.0f;
            if (SniperMouse.Singleton != null)
                SniperMouse.Singleton.firstAccEntry = true;
		}
		else
		{
			Time.timeScale = 1.0f;
			JEEnginePause.SystemPaused = false;
			
		}
	}
}
