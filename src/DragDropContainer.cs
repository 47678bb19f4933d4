using UnityEngine;

/// <summary>
/// A slot that a JEDragDropItem can be dropped into and docked in.
/// </summary>
public class DragDropContainer : MonoBehaviour
{
	public JEDragDropItem OccupiedBy;
	public bool allowReplace;
	public JEDragDropItem[] onlyAllow;
	public DragDropContainer[] swapableContainers;
}
