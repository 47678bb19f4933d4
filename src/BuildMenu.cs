/*
 * Draws an immediate-mode build bar for the ObjectPlacer on the same GameObject. The bar has an
 * Open/Close toggle, one button per entry in objPlacer.names, and Rotate and Cancel while an
 * object is being placed. The open state is copied into GridManager.TileSelector.tilesActive. Each
 * OnGUI pass sets GUIManager.Active only while the mouse is over the toggle or the bar.
 */
using UnityEngine;

public class BuildMenu : MonoBehaviour {

	ObjectPlacer objPlacer;

	bool open;

	// Use this for initialization
	void Start () {
		objPlacer = gameObject.GetComponent<ObjectPlacer>();

		// Starts in the same state as the tile selector, so the menu and the tiles agree from the
		// first frame.
		open = GridManager.TileSelector.tilesActive;
	}
	
	void OnGUI () {
        // Cleared on every pass, so the flag is true only when one of the hit tests below sets it
        // again.
        GUIManager.Active = false;

		if (open)
		{
			if (GUI.Button(new Rect(10, Screen.height-20-30-10, 60, 20), "Close"))
			{
				open = false;
				GridManager.TileSelector.tilesActive = false;
				objPlacer.Cancel();
			}
			int width = 0;
			// Button rects inside the group are relative to its corner at x 10, 30 pixels above
			// the bottom edge.
			GUI.BeginGroup(new Rect(10, Screen.height-20-10, 2210, 20));
			// Rotate and Cancel take two 70-pixel slots. With three names the bar is 20+210=230
			// wide, or 370 while placing.
			int cancelAddition = objPlacer.IsPlacing ? 140 : 0;
			width = 20 + cancelAddition + (objPlacer.names.Length * 70);
			GUI.Box(new Rect(0, 0, width, 20), string.Empty);
			for (int i = 0; i < objPlacer.names.Length; i++)
			{
				if (GUI.Button(new Rect(10+(i*70), 0, 60, 20), objPlacer.names[i]))
				{
					objPlacer.PlaceObject(i);
				}
			}
			
			if (objPlacer.IsPlacing)
			{
				if (GUI.Button(new Rect(10+(objPlacer.names.Length*70), 0, 60, 20), "Rotate"))
				{
					objPlacer.Rotate();
				}
				
				if (GUI.Button(new Rect(10+((objPlacer.names.Length+1)*70), 0, 60, 20), "Cancel"))
				{
					objPlacer.Cancel();
				}
			}
			
			// Unity reports the mouse from the bottom-left corner and GUI rects from the top-left,
			// so y is flipped before mapping through the inverse GUI matrix.
			Vector3 mp = GUI.matrix.inverse.MultiplyPoint3x4(
				new Vector3(Input.mousePosition.x, 
			            	Screen.height - Input.mousePosition.y,
			            	1));
			Rect screenRect = new Rect(10, Screen.height-20-10, width, 20);
			if (screenRect.Contains(new Vector2(mp.x, mp.y)) || new Rect(10, Screen.height-20-30-10, 60, 20).Contains(new Vector2(mp.x, mp.y)))
			{
				GUIManager.Active = true;
			}
			
			GUI.EndGroup();
		}
		else
		{
			if (GUI.Button(new Rect(10, Screen.height-20-30-10, 60, 20), "Open"))
			{
				open = true;
				GridManager.TileSelector.tilesActive = true;
			}
			
			Vector3 mp = GUI.matrix.inverse.MultiplyPoint3x4(
				new Vector3(Input.mousePosition.x, 
			            	Screen.height - Input.mousePosition.y,
			            	1));
			Rect screenRect = new Rect(10, Screen.height-20-30-10, 60, 20);
			if (screenRect.Contains(new Vector2(mp.x, mp.y)))
			{
				GUIManager.Active = true;
			}
		}
	}
}
