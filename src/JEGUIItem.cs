using UnityEngine;
using Assets.Scripts.System.Security;

/// <summary>
/// Shows the stored count for one item type, reread every frame.
/// </summary>
public class JEGUIItem : MonoBehaviour {

	public UILabel itemsNbr;
	public GlobalStatistics.JEItem.UsableItems itemType;
	// Use this for initialization
	void Start () {
		if (itemsNbr == null)
		{
			enabled = false;
			// Fails early so a missing label is not hit in Update.
			throw new UnityEngine.UnityException("Must connect itemsNbr at " + gameObject.name);
		}
	}
	
	// Update is called once per frame
	void Update () {
		int itemsSum = JEDataAccess.GetInt("totItems" + itemType.ToString(), 0);
				itemsNbr.text = itemsSum.ToString ();
	}
}
