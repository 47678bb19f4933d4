/*
 * Abstract base holding private frequency and time settings with their on/off flags.
 */
using UnityEngine;

public abstract class FSMCondition
{
	private bool useFrequency;
	private bool useTime;
	private int frequency;
	private float time;
}
