/*
 * Holds trigger hooks for five heart states and a hidden currentState integer, and has no
 * behaviour of its own.
 */
using UnityEngine;

public class SniperHeartBinder : MonoBehaviour
{
	public OnTriggerInteraction onFull;
	public OnTriggerInteraction onHalf;
	public OnTriggerInteraction onFullBeating;
	public OnTriggerInteraction onHalfBeating;
	public OnTriggerInteraction onBrokenHeart;
	[HideInInspector]
	public int currentState;
}
