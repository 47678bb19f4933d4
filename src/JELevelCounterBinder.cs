/*
 * Holds three label references for progress, progress type and reward.
 */
using UnityEngine;

public class JELevelCounterBinder : MonoBehaviour {
	public UILabel labelProgress;
	public UILabel labelTypeOfProgress;
	public UILabel rewardLabel;
}
