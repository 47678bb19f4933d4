/*
 * Each slot registers itself by slotNbr in the static slots table on Start and then hides its
 * GameObject. CalculateScore turns end-of-level statistics into points in one of four modes:
 * accuracy percent, time left or elapsed, surviving defended objects, or the summed scores of
 * matching death descriptors plus optional hit bonuses. CreateNumberText fills the number label
 * from the same quantities. AddScore adds the score to the level's high score in every mode except
 * Group.
 */
using UnityEngine;
using System.Collections.Generic;

public class JELevelSuccessSlotItem : MonoBehaviour {
	public enum TypeOfSuccessSlot {
		Group,
		Timer,
		Accuracy,
		Defend
	}
	
	[System.Serializable]
	public class GroupList {
		public Globals.TargetType group;
		public List<Globals.TargetExactType> specificTypes;
		public List<Globals.DeathType> deathType;
	}
	
	/// <summary>
	/// Because the table is static, its entries outlive the level until a slot with the same number
	/// replaces them.
	/// </summary>
	public static Dictionary<int, JELevelSuccessSlotItem> slots = 
		new Dictionary<int, JELevelSuccessSlotItem>();
	
	public TypeOfSuccessSlot typeOfMode;
	public int scorePerDefendedObject = 255;
	public int slotNbr;
	public int nbrToDefend;
	public bool includeHitBonus = false;
	public bool includeHitBonusText = false;
	public Globals.TimeFormat displayTimeFormat;
	public List<GroupList> groups = new List<GroupList>();
	
	public UILabel number;
	public UILabel score;
	
	public string groupPreNbrText = "x";
	public string groupPostNbrText = string.Empty;
	
	public float limitTotalTimeSeconds = 360f;
	public int scorePerSecond = 35;
	
	public int scorePerPercentOfAccuracy = 55;
	
	// Use this for initialization
	void Start () {
		// Removing first keeps the Add below from throwing on a duplicate number, so the newest
		// slot wins.
		if (slots.Remove(slotNbr))
			Debug.Log("JELevelSuccessSlotItem is overwriting already added slot on nbr "+ slotNbr 
				+ " at "+ gameObject.name);
		
		if (number == null)
			throw new UnityException("Number needs to be connect at "+ gameObject.name);
		
		if (score == null)
			throw new UnityException("Score needs to be connected at "+ gameObject.name);
		
		slots.Add(slotNbr, this);
		
		// The label checks above throw before Add, so a slot missing a label is never registered.
		gameObject.SetActive(false);
	}
	
	public void AddScore() {
		if (typeOfMode != TypeOfSuccessSlot.Group) {
			GlobalStatistics.CurrentLevel.currentHighScore += CalculateScore();
		}
	}
	
	public void CreateNumberText() {
		if (typeOfMode == TypeOfSuccessSlot.Accuracy) {
			// Zero shots shows as 100%, which matches CalculateScore and avoids dividing by zero.
			if (GlobalStatistics.SniperShotsFired > 0) {
				number.text = "("+ GlobalStatistics.TotalHits +"/"+ GlobalStatistics.SniperShotsFired
					+") "+ (int)(100f * GlobalStatistics.TotalHits / GlobalStatistics.SniperShotsFired) + "%";
			} else {
				number.text = "("+ GlobalStatistics.TotalHits +"/"+ GlobalStatistics.SniperShotsFired +") 100%";
			}
		} else if (typeOfMode == TypeOfSuccessSlot.Timer) {
			if (limitTotalTimeSeconds <= 0) {
				number.text = Globals.TimeToFormat(
					GlobalStatistics.CurrentLevel.completionTime, displayTimeFormat);
			} else {
				number.text = Globals.TimeToFormat(
					Mathf.Max(limitTotalTimeSeconds - GlobalStatistics.CurrentLevel.completionTime, 0), 
					displayTimeFormat);
			}
		} else {
			var deathDesc = new List<GlobalStatistics.DeathDescriptor>();
			GetAll(deathDesc);
			if (typeOfMode == TypeOfSuccessSlot.Defend) {
				// Shows how many defended objects remain: with 5 to defend and 2 matching deaths,
				// the default text is x3.
				number.text = groupPreNbrText + Mathf.Max(nbrToDefend - deathDesc.Count, 0) + groupPostNbrText;
			} else {
				number.text = groupPreNbrText + deathDesc.Count + groupPostNbrText;
			}
			if (includeHitBonus && includeHitBonusText) {
				number.text += " "+ GlobalStatistics.HitDescriptors.Count +" hits";
			}
		}
	}
	
	void GetAll(List<GlobalStatistics.DeathDescriptor> deathDesc) {
		foreach(var group in groups) {
			if (group.specificTypes == null || group.specificTypes.Count == 0 
				|| group.specificTypes.Contains(Globals.TargetExactType.None)) {
				AddDeathDesc(deathDesc, group, Globals.TargetExactType.None);
			} else {
				foreach(var type in group.specificTypes) {
					AddDeathDesc(deathDesc, group, type);
				}
			}
		}
	}
	
	void AddOnlyNew(List<GlobalStatistics.DeathDescriptor> deathDesc, 
		List<GlobalStatistics.DeathDescriptor> newDeathDesc) 
	{
		if (newDeathDesc == null || newDeathDesc.Count == 0) return;
		foreach(var desc in newDeathDesc) {
			// Uses List.Contains equality, so a descriptor matched by several groups or types is
			// counted once. Each check scans the whole list.
			if (!deathDesc.Contains(desc)) {
				deathDesc.Add(desc);
			}
		}
	}
	
	void AddDeathDesc(List<GlobalStatistics.DeathDescriptor> deathDesc,
		GroupList group, Globals.TargetExactType tet) 
	{
		if (group.deathType == null || group.deathType.Count == 0 
			|| group.deathType.Contains(Globals.DeathType.None)) {
			AddOnlyNew(deathDesc, 
				GlobalStatistics.DeathDescGroup.LookUpDescriptors(
					group.group, tet, Globals.DeathType.None, true));
		} else {
			foreach (var dtype in group.deathType) {
				AddOnlyNew(deathDesc,
					GlobalStatistics.DeathDescGroup.LookUpDescriptors(
						group.group, tet, dtype, true));
			}
		}
	}
	
	public int CalculateScore() {
		if (typeOfMode == TypeOfSuccessSlot.Accuracy) {
			if (GlobalStatistics.SniperShotsFired > 0) {
				// The percent is truncated before multiplying: 7 hits from 9 shots gives 77, and
				// 77 times 55 is 4235.
				return (int)(100f * GlobalStatistics.TotalHits / GlobalStatistics.SniperShotsFired) * scorePerPercentOfAccuracy;
			} else {
				return 100 * scorePerPercentOfAccuracy;
			}
		} else if (typeOfMode == TypeOfSuccessSlot.Timer) {
			if (limitTotalTimeSeconds <= 0) {
				// With no limit, the product is truncated. With a limit, the clamped time left is
				// truncated first: a 360 s limit and 300.4 s completion give 59 times 35, which is
				// 2065.
				return (int)(GlobalStatistics.CurrentLevel.completionTime
					* scorePerSecond);
			} else {
				return (int)Mathf.Max(limitTotalTimeSeconds - GlobalStatistics.CurrentLevel.completionTime, 0)
					* scorePerSecond;
			}
		} else if (typeOfMode == TypeOfSuccessSlot.Defend) {
			var deathDesc = new List<GlobalStatistics.DeathDescriptor>();
			GetAll(deathDesc);
			// Deaths among the defended lower the score, clamped at zero: 5 to defend with 2 lost
			// gives 3 times 255, which is 765.
			return Mathf.Max(nbrToDefend - deathDesc.Count, 0) * scorePerDefendedObject;
		} else {
			var deathDesc = new List<GlobalStatistics.DeathDescriptor>();
			GetAll(deathDesc);
			int score = 0;
			foreach(GlobalStatistics.DeathDescriptor desc in deathDesc) {
				score += desc.score;
			}
			
			if (includeHitBonus) {
				// Only positive hit scores are added, so a negative hit never lowers the bonus.
				foreach(GlobalStatistics.HitDescriptor desc in GlobalStatistics.HitDescriptors) {
					if (desc.score > 0)
						score += desc.score;
				}
			}
			
			return score;
		}
	}
}
