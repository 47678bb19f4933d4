/*
 * Handles clicks on selectable objects while nothing is being placed. A click selects an object
 * and swaps its shaders to hightlightShader, and clicking it again restores them. The selected
 * object's attack locations are highlighted every frame. A building gets OnLeftClick. Other
 * ActionBase objects arm a move, so the next click sends them to a point of interest on the
 * clicked object or to the terrain.
 */
using UnityEngine;

public class ObjectSelector : MonoBehaviour {

	public Shader hightlightShader;

	/// <summary>
	/// These arrays are non-null only between the two ShaderSwap calls. ShaderSwap reads their null
	/// state to decide whether to apply or restore.
	/// </summary>
	Renderer[] meshRenderers;
	Shader[] originals;
	
	
	Vector3 lastMousePosition; //optimize only calculating the objects when the mouse location has changed. (less slighty less calced)

	ObjectPlacer objPlacer;

	GameObject current;
	bool clickedObject = false;

	// Use this for initialization
	void Start () {
		objPlacer = gameObject.GetComponent<ObjectPlacer>();

	}
	
	void ResetShaderSwap()
	{
		meshRenderers = null;
		originals = null;
	}

	bool SetMeshRenderers(GameObject obj)
	{
		meshRenderers = obj.GetComponentsInChildren<SkinnedMeshRenderer>(true);
		if (meshRenderers.Length == 0)
			meshRenderers = obj.GetComponentsInChildren<MeshRenderer>(true);
		return !(meshRenderers.Length == 0);
	}
	
	/// <summary>
	/// Toggles the highlight. The first call collects the renderers of current, or of its parent
	/// when current has none, then saves each shader and replaces it. The next call writes the
	/// saved shaders back and clears the arrays.
	/// </summary>
	public void ShaderSwap()
	{
		bool swap = false;
		if (meshRenderers == null)
		{
			swap = true;

			if (!SetMeshRenderers(current))
				SetMeshRenderers(current.transform.parent.gameObject);

			originals = new Shader[meshRenderers.Length];
		}

		for (int i = 0; i < meshRenderers.Length; i++)
		{
			// A destroyed renderer compares equal to null in Unity, so the loop stops there and
			// leaves later entries untouched.
			if (meshRenderers[i] == null)
				break;
			if (swap)
			{
				originals[i] = meshRenderers[i].material.shader;
				meshRenderers[i].material.shader = hightlightShader;
			}
			else
			{
				meshRenderers[i].material.shader = originals[i];
			}
		}
		if (!swap)
		{
			meshRenderers = null;
			originals = null;
		}

	}

	// Update is called once per frame
	void Update () {
		if (objPlacer.IsPlacing)
			return;

		GridManager.TileSelector.ClearSelected();

		if (current != null)
		{
			ActionBase bldBase = current.GetComponent<ActionBase>();
			if (bldBase != null)
			{
				for (int i = 0; i < bldBase.attackLocations.Count; i++)
				{
					GridManager.TileSelector.AddSelectedTile(bldBase.attackLocations[i].Position);
				}
			}
		}

		if (Input.mousePosition != lastMousePosition && clickedObject)
		{
			Vector3 terrainLocation;
			if (TileSelector.MouseOnGridPosition(out terrainLocation))
			{
				GridManager.TileSelector.AddSelectedTile(terrainLocation);
			}
		}

		// lastMousePosition changes only here, so a click at exactly the position of the last
		// selecting click does not select.
		if (Input.mousePosition != lastMousePosition && Input.GetMouseButtonDown(0))
		{
			GameObject go = SelectObject();
			if (current != null && go == current)
			{
				clickedObject = false;
				ShaderSwap();
				current = null;
				return;
			}
			else if (go != null && current == null)
			{
				clickedObject = false;
				current = go;
				ShaderSwap();
			}

			lastMousePosition = Input.mousePosition;
		}
		if (current != null)
		{
			// This also runs in the frame of a selecting click. A newly selected building gets
			// OnLeftClick at once, and any other ActionBase is armed at once.
			if (Input.GetMouseButtonDown(0) && !clickedObject)
			{
				//Click on action
				ActionBase actBaseLeft = current.GetComponent<ActionBase>();
				if (actBaseLeft != null)
				{
					if (actBaseLeft is BuildingActions)
					{
						if (actBaseLeft.OnLeftClick())
						{
							ResetShaderSwap();
							current = null;
						}
					}
					else
					{
						clickedObject = true;
					}
				}
			}
			else if (Input.GetMouseButtonDown(0) && clickedObject)
			{
				ActionBase actBaseLeft = current.GetComponent<ActionBase>();
				
				if (actBaseLeft != null)
				{
					Vector3 terrainPosition;
					GameObject clicked = SelectObject();
					ActionBase actBase = null;
					if (clicked != null)
						actBase = clicked.GetComponent<ActionBase>(); 
					ActionBase.POILocation closest;
					if (actBase != null && actBase.FindClosestPOIOfType(actBaseLeft.transform.position, actBaseLeft.interactsWithPOITypes, out closest))
					{
						actBaseLeft.GoToAndUsePOI(closest);
					}
					else if (GridManager.MouseOnTerrainPosition(out terrainPosition))
					{
						actBaseLeft.GoToPosition(terrainPosition);
					}
				}
				else
				{
					clickedObject = false;
				}
			}
		}
	}

	/// <summary>
	/// Returns null while the GUI is active or when nothing on Globals.SelectAbleMask lies within
	/// 1000 units along the camera ray. A ReferenceBase hit is redirected to its actionHolder.
	/// </summary>
	public static GameObject SelectObject()
	{
		if (GUIManager.Active)
			return null;

		RaycastHit hit = new RaycastHit();
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		var layerMask = Globals.SelectAbleMask;
		if (Physics.Raycast(ray, out hit, 1000, layerMask))
		{
			var hitObjectGameObject = hit.collider.gameObject;

			ReferenceBase refer;
			if ((refer = hitObjectGameObject.GetComponent<ReferenceBase>()) != null)
			{
				hitObjectGameObject = refer.actionHolder;
			}
			return hitObjectGameObject;
		}

		return null;
	}
}
