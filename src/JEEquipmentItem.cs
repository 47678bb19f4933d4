using UnityEngine;

/// <summary>
/// Cosmetic piece tagged by group, picked at random by JEEquipmentSelector.
/// </summary>
public class JEEquipmentItem : MonoBehaviour {

	public enum ItemGroupType
	{
		Hat,
		Glasses,
		Mustasch,
		/// <summary>
		/// Kept last as a sentinel, not a real group.
		/// </summary>
		_LastDoNotUse
	}

	public ItemGroupType item;
	////  A negative probability counts as 1.0f.
	public float probability = 1.0f;
}
