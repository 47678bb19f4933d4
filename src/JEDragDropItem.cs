/*
 * Lets an NGUI widget be dragged and docked into a DragDropContainer. Awake records the enclosing
 * container as both owner and currentOwner and marks it occupied. OnDrag moves the item under
 * DragDropRoot.root. OnPress turns off the item's collider while it is held, so the release
 * raycast in UICamera.lastHit hits what lies beneath. On release it calls Drop, which springs the
 * item to a container.
 */
using UnityEngine;

/// <summary>
/// Simple example script of how a Window can be dragged and dropped into be docked into a DragDropContainer object.
/// </summary>

[AddComponentMenu("NGUI/Examples/Drag and Drop Item")]
public class JEDragDropItem : MonoBehaviour
{
	public GameObject prefab;

	Transform mTrans;
	bool mIsDragging = false;
	Transform mParent;
	public DragDropContainer owner;
	public DragDropContainer currentOwner;
	public OnTriggerInteraction onComplete;

	void UpdateTable ()
	{
	}

	/// <summary>
	/// Chooses the target in this order: containerDefined, or else the container under the last
	/// hit. If the hit is an item, a non-container or an occupied container, it uses a container
	/// from the hit's parents, kept only if allowReplace is set, and that marks a swap. The target
	/// is cleared unless onlyAllow is empty or lists this item. With change set or no target left,
	/// it uses swapContainer, or else owner.
	/// </summary>
	public void Drop (bool change = false, DragDropContainer swapContainer = null, DragDropContainer containerDefined = null, JEDragDropItem dragAndDropDefined = null)
	{
		Collider col = UICamera.lastHit.collider;
		DragDropContainer ctr = containerDefined;
		if (containerDefined == null)
			ctr = col != null ? col.gameObject.GetComponent<DragDropContainer>() : null;

		JEDragDropItem item = dragAndDropDefined;
		if (dragAndDropDefined == null)
			item = col != null ? col.gameObject.GetComponent<JEDragDropItem>() : null;

		bool didSwap = false;
		if (item || ctr == null || ctr.OccupiedBy != null)
		{
			if (ctr == null && col != null)
			{
				ctr = NGUITools.FindInParents<DragDropContainer>(col.gameObject);
			}
			
			if (ctr != null)
			{
				didSwap = true;
				if (!ctr.allowReplace)
				{
					ctr = null;
					didSwap = false;
				}
			}
		}
		
		if (ctr != null && ctr.onlyAllow != null && ctr.onlyAllow.Length > 0)
		{
			bool didAllow = false;
			
			for (int i = 0; i < ctr.onlyAllow.Length; i++)
			{
				if (ctr.onlyAllow[i] == this)
				{
					didAllow = true;
					break;
				}
			}
			
			if (!didAllow)
				ctr = null;
		}

		if (change || ctr == null)
		{
			if (swapContainer == null)
				ctr = owner; // Return to the original window
			else
				ctr = swapContainer;
			didSwap = false;
		}

		// Clear earlier table's parent
		if (currentOwner != null && currentOwner.OccupiedBy == this)
			currentOwner.OccupiedBy = null;

		if (ctr != null)
		{
			// If we are replacing another iten, then drop it back in this item's owner's location
			if (didSwap && ctr.OccupiedBy != null)
			{
				// The displaced item moves to this item's previous container only if ctr lists it
				// in swapableContainers, and otherwise goes home. currentOwner was already cleared
				// of OccupiedBy above, so it finds that slot free.
				bool isPossibleSwap = false;
				for (int i = 0; i < ctr.swapableContainers.Length; i++)
				{
					if (ctr.swapableContainers[i] == currentOwner)
					{
						isPossibleSwap = true;
						break;
					}
				}
				
				if (isPossibleSwap)
					ctr.OccupiedBy.Drop (true, currentOwner);
				else
					ctr.OccupiedBy.Drop (true, null);
			}
			// determine camera
			UIAnchor uIAnchor = NGUITools.FindInParents <UIAnchor>(gameObject);
			Camera cam;
			if(uIAnchor == null)
				cam = NGUITools.FindInParents<Camera>(gameObject);
			else
				cam = uIAnchor.uiCamera;

			// Move this into a new container
			SpringPosition.Begin(gameObject, ctr.transform.position, 20f, true).onFinished = onFinished;
			currentOwner = ctr;
		}
		else
		{
			// Otherwise just snap back to the original location
			mTrans.parent = mParent;
		}
		
		UpdateTable();
		if (currentOwner != null)
			NGUITools.MarkParentAsChanged(currentOwner.gameObject);
	}

	/// <summary>
	/// Runs when the spring to currentOwner ends. If another item occupied the container during the
	/// move, Drop(true) sends this one back to owner. Otherwise it claims the slot, reparents under
	/// it with z flattened, fires onComplete(false) and starts centring.
	/// </summary>
	void onFinished ()
	{
		if (currentOwner.OccupiedBy != null)
		{
			Drop (true);
		}
		else
		{
			currentOwner.OccupiedBy = this;
			mTrans.parent = currentOwner.transform;
			Vector3 pos = mTrans.localPosition;
			pos.z = 0f;
			mTrans.localPosition = pos;
			UpdateTable();
			NGUITools.MarkParentAsChanged(currentOwner.gameObject);

			if (onComplete != null)
				onComplete.OnTrigger(false);
			onMoveFinished();
		}
	}

	/// <summary>
	/// Springs toward local zero again until the offset, with z ignored, is within 0.01. The end of
	/// each spring calls this method again.
	/// </summary>
	void onMoveFinished(){
		Vector3 pos = mTrans.localPosition;
		pos.z = 0f;
		if (pos.magnitude > 0.01f)
			SpringPosition.Begin(gameObject, Vector3.zero, 120f, false).onFinished = onMoveFinished;
	}

	// Use this for initialization
	void Awake()
	{
		mTrans = transform;
		currentOwner = owner = NGUITools.FindInParents<DragDropContainer>(gameObject);
		if (currentOwner != null) currentOwner.OccupiedBy = this;
	}

	void OnDrag (Vector2 delta)
	{
		if (enabled)
		{
			if (UICamera.currentTouchID > -2)
			{
				if (!mIsDragging)
				{
					mIsDragging = true;
					mParent = mTrans.parent;
					mTrans.parent = DragDropRoot.root;
					Vector3 pos = mTrans.localPosition;
					pos.z = 0f;
					mTrans.localPosition = pos;
					NGUITools.MarkParentAsChanged(gameObject);
				}
				else
				{
					// Converts the screen-pixel delta to UIRoot units. With an adjustment of 2, a
					// 5-pixel move becomes 10 units.
					float pixelSizeAdjustment = UIRoot.GetPixelSizeAdjustment(gameObject);
					delta.x *= pixelSizeAdjustment;
					delta.y *= pixelSizeAdjustment;
					mTrans.localPosition += (Vector3)delta;
				}
			}
		}
	}
	
	void OnPress (bool isPressed)
	{
		if (enabled)
		{
			mIsDragging = false;
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = !isPressed;
			if (!isPressed) Drop();
		}
	}
}
