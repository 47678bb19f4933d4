using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The action of a back button. It runs on the button's click, and ButtonClicked calls OnClick when
/// Escape (the Android back key) reaches this button, so the key and the click go back alike.
/// </summary>
public class JEBackButton : MonoBehaviour
{
    public List<EventDelegate> onBack = new List<EventDelegate>();

    public void OnClick()
    {
        EventDelegate.Execute(onBack);
    }
}
