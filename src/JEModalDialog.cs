/*
 * A dialog that takes focus from JEModalDialogManager when enabled and reports back to it when
 * closed. Close runs the OnClosed hook, then closeEvent, then the manager, then the onClose
 * trigger. It is reached from a click on any of the closeButtons, from a press that is not on an
 * excluded object, and on disable or destroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class JEModalDialog : MonoBehaviour 
{
    public OnTriggerInteraction onFocus;
    public OnTriggerInteraction onLostFocus;
	public OnTriggerInteraction onClose;
	public List<ButtonClicked> closeButtons;
	public List<GameObject> exludedClosePresses;
	public List<ButtonClicked>  onlyAllowButtons;
	
    public delegate void NotificationStatus(JEModalDialog sender);
	public NotificationStatus closeEvent;
	
	protected virtual void OnClosed()
	{
	}
	public void Close()
	{
		OnClosed();
		if (closeEvent != null)
		{
			closeEvent(this);
		}
		JEModalDialogManager.DialogFinished(this);
		
		OnTriggerExtensions.Trigger(onClose);
	}
	
	void Closed( ButtonClicked sender, bool Clicked)
	{
		Close();
	}
	
	public void Focus()
	{
		// Only dialogs with exclusions take over the generic handler, and LostFocus releases it
		// only if this dialog still holds it.
		if (exludedClosePresses != null && exludedClosePresses.Count > 0)
		{
            UICamera.genericEventHandler = this.gameObject;

        }
        OnTriggerExtensions.Trigger(onFocus);
    }
    public void LostFocus()
    {
        if (UICamera.genericEventHandler == this.gameObject)
            UICamera.genericEventHandler = null;
        OnTriggerExtensions.Trigger(onLostFocus);
    }
    // Use this for initialization
    void Awake () 
	{
		foreach (ButtonClicked button in closeButtons)
		{
			button.OnFullButtonClick += Closed;	
		}
	}

    void OnPress(bool isPressed)
	{
		// A press on an excluded object returns before anything closes.
		foreach (GameObject go in exludedClosePresses)
		{
			if (UICamera.currentTouch.pressed == go)
			{
				return;	
			}
		}
		
		// Only the press-down closes the dialog, not the release.
		if (isPressed)
		{
			Close();
		}
	}

	void OnDestroy()
	{
		Close();
	}

	void OnEnable()
	{
		JEModalDialogManager.Focus(this);
	}

	void OnDisable()
	{
		Close();
	}
}
