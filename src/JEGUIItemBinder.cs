/*
 * Checks its label and button references, registers with GlobalStatistics under its usage form,
 * and then hides its GameObject. A missing reference throws before registration, leaving the
 * object unregistered and active.
 */
using UnityEngine;
using Assets.Scripts.Items;
using Assets.Scripts.System.Security;

public class JEGUIItemBinder : MonoBehaviour {

	public GlobalStatistics.JEItem.UsageForm usage;

	public GlobalStatistics.JEItem.UsableItems item;
	public OnTriggerInteraction onEmpty;
	public OnTriggerInteraction onItems;
	public OnTriggerInteraction onConsumed;
	public UILabel itemNbrLabel;
	public ButtonClicked itemButtonSelection;
	// Use this for initialization
	void Awake () {
		if (itemNbrLabel == null || itemButtonSelection == null)
		{
			throw new UnityEngine.UnityException("Please check the variables on the JEGUIItemBinder-script on " + gameObject.name);
		}
		// Registration comes before hiding, so GlobalStatistics keeps a reference to the binder
		// while it is inactive.
		GlobalStatistics.RegisterBinder(usage, this);
		gameObject.SetActive (false);
	}
}
