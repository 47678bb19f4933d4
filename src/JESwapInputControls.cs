/*
 * Switches between touch and mouse control when a button is clicked and stores the choice under
 * controlMode. A stored 0 means touch, and 0 is also the default when nothing has been saved. The
 * mode field starts at 0 whatever was stored, so the first click always selects mode 1.
 */
using UnityEngine;

#region Security

using Assets.Scripts.System.Security;


#endregion

public class JESwapInputControls : MonoBehaviour
{
    public static bool IsUsingTouchControls
    {
        get
        {
            if (JEDataAccess.GetInt("controlMode", 0) == 0)
            {
                return true;
            }
            return false;
        }
    }

    public ButtonClicked changeMode;
    public OnTriggerInteraction onTouch;
    public OnTriggerInteraction onMouse;

    int mode = 0;

	// Use this for initialization
	void Start ()
	{
        changeMode.OnFullButtonClick += ChangeMode;
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

    void Change()
    {
        // Mode 1 is mouse control. It turns off the sniper scope's touch input and fires the mouse
        // interaction.
        if (mode == 1)
        {
            if (SniperScope.instance != null)
                SniperScope.instance.useTouch = false;
			onMouse.Trigger();
		}
        else 
        {
            if (SniperScope.instance != null)
                SniperScope.instance.useTouch = true;

			onTouch.Trigger();
		}

        // The cursor is only changed when no sniper scope exists. Only mouse mode unlocks it.
        if (SniperScope.instance == null)
        {
            Debug.Log("Updating Controls!");
            if (mode == 1)
            {
                Cursor.visible = true;
                Screen.lockCursor = false;
            }
            else
            {
                Cursor.visible = false;
            }
        }
        // Saving here makes IsUsingTouchControls report the new mode.
        JEDataAccess.SetInt("controlMode", mode);
    }

    void ChangeMode(ButtonClicked sender, bool Clicked)
    {
        if (mode == 1)
            mode = 0;
        else
            mode = 1;

        Change();
    }
}
