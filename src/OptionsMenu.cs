/*
 * Draws an immediate-mode box with one button per scene in the build, and a click loads that scene
 * by index.
 */
using UnityEngine;

public class OptionsMenu : MonoBehaviour {
	//Simple menu that lists all the levels
	private void OnGUI()
	{
		GUI.Box(new Rect(10,10,200,50 + Application.levelCount * 30), "Level Loading Menu");
		
		for(int i = 0; i < Application.levelCount; i ++)
		{
			if (GUI.Button(new Rect(20,40 + i * 30,80,20), "Level " + (i+1)))
			{
				Application.LoadLevel(i);
			}
		}
	}
}
