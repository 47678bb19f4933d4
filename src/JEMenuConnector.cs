/*
 * Holds the button whose onClick receives the pause trigger at level start.
 */
using UnityEngine;

public class JEMenuConnector : MonoBehaviour {
	public ButtonClicked connectPauseWithButtonOnClick;
}
