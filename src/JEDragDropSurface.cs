using UnityEngine;

/// <summary>
/// Simple example script of how a Window can be dragged and dropped into be docked into a DragDropContainer object.
/// </summary>

[AddComponentMenu("NGUI/Examples/JE Drag and Drop Surface")]
public class JEDragDropSurface : MonoBehaviour
{
	public bool rotatePlacedObject = false;
	public bool replaceOnNewItem = true;

	/// <summary>
	/// Objects without a JEDragDropItem are ignored. For an item, its prefab is spawned at the drop
	/// hit point and the dragged object is destroyed.
	/// </summary>
	void OnDrop (GameObject go)
	{
		JEDragDropItem item = go.GetComponent<JEDragDropItem>();
		
		if (item != null)
		{
			GameObject child = NGUITools.AddChild(gameObject, item.prefab);
			Transform t = child.transform;
			t.position = UICamera.lastHit.point;
			// LookRotation points forward along the hit normal. The extra 90° about X turns the
			// prefab's up axis onto the normal.
			if (rotatePlacedObject)
			    t.rotation = Quaternion.LookRotation( UICamera.lastHit.normal ) * Quaternion.Euler( 90,0,0 );


			Destroy(go);
		}
	}
}
