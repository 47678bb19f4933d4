/*
 * Keeps modal dialogs as a stack: hasFocus is the top, and activeModals holds the dialogs it
 * covered. A new focus request pushes the current dialog. Finishing the focused dialog pops the
 * previous one back into focus, or clears focus and fires onAllClosed when none remain. Finishing
 * a covered dialog only removes it. onActiveModal fires only when focus goes from no dialog to
 * some dialog.
 */
using System.Collections.Generic;
using UnityEngine;

public class JEModalDialogManager : MonoBehaviour 
{
    public OnTriggerInteraction onActiveModal;

    public OnTriggerInteraction onAllClosed;
	public JEModalDialog hasFocus;
	public BetterList<JEModalDialog> activeModals = new BetterList<JEModalDialog>();

	static JEModalDialogManager _current;
	public static void Focus(JEModalDialog dialog)
	{
		Current.RequestFocus(dialog);
	}

	public void RequestFocus(JEModalDialog dialog)
    {
        if (hasFocus != null)
		{
			hasFocus.LostFocus();
			activeModals.Add(hasFocus);
		}
        else
        {
            OnTriggerExtensions.Trigger(onActiveModal);
        }

        hasFocus = dialog;
		hasFocus.Focus();

    }

    public static void DialogFinished(JEModalDialog dialog)
    {
        if (Current != null)
            Current.DialogCompleted(dialog);
    }

    public void DialogCompleted(JEModalDialog dialog)
    {
        if (dialog == hasFocus)
        {
            hasFocus.LostFocus();
                

            if (activeModals.size > 0)
            {
                hasFocus = activeModals.Pop();
                hasFocus.Focus();

            }
            else
            {
                hasFocus = null;
                OnTriggerExtensions.Trigger(onAllClosed);
            }
        }
        else
        {
            activeModals.Remove(dialog);
        }
    }

    public static JEModalDialogManager Current
    {
        get 
        { 
            // A destroyed Unity object compares equal to null, so a torn-down manager reads as
            // absent.
            if (_current != null && _current.gameObject != null)
                return _current;
            return null;
        }
    }

    // Use this for initialization
    void Awake () 
	{
		// The last manager to wake becomes Current.
		_current = this;
	}
}
