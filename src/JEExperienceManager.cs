/*
 * Maps kills to experience points. The inspector-set experiences are indexed in Start into a
 * descriptor group keyed by target type, exact type and death type. GetXpForKill returns the xp of
 * the first match, or 0 if there is none. Awake publishes this instance through
 * GlobalStatistics.experienceManager.
 */
using UnityEngine;
using Assets.Scripts.Common;
using System.Collections.Generic;

public class JEExperienceManager : MonoBehaviour {

	JEDeathDescriptorGroup<JEExperience> deathDescGroup = new JEDeathDescriptorGroup<JEExperience>();
	
	
	public List<JEExperience> experiences = new List<JEExperience>();
	
	[System.Serializable]
	public class JEExperience : GlobalStatistics.BasicDescriptor {
		public int xp;
		
	}
	
	void Awake () {
		GlobalStatistics.experienceManager = this;
	}

	
	public int GetXpForKill(GlobalStatistics.DeathDescriptor desc) {
		List<JEExperience> list;
		
		list = deathDescGroup.SearchDescriptor(desc.TargetType, desc.TargetExactType, desc.DeathType);
		if (null != list && list.Count != 0) {
			return list[0].xp;
		}
		return 0;
		
	}
	
	void Start () {
		
		deathDescGroup = new JEDeathDescriptorGroup<JEExperience>();
		
		foreach(JEExperience e in this.experiences) {
			deathDescGroup.LookUpDescriptors(e._tt, e._tet, e._dt, true).Add(e);
		}
		
	}
	

}
