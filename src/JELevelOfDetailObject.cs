/*
 * Declares the LOD levels and lets a scene object list what to show or trigger at each level; it
 * registers itself with the manager in Start, where higher enum values mean less detail.
 */
using UnityEngine;
using System.Collections.Generic;

public class JELevelOfDetailObject : MonoBehaviour {

    [System.Serializable]
    public class LevelObjectOrTrigger {
        public JELevelOfDetailObject.LODLevels lodLevel;
        public GameObject triggerObject;
        public OnTriggerInteraction onTrigger;
    }

    public List<LevelObjectOrTrigger> reactions = new List<LevelObjectOrTrigger>();

    public enum LODLevels {
        Ultra = 0,
        High = 1,
        Medium = 2,
        Low = 3,
    }

    void Start() {
        JELevelOfDetailManager.Add(this);
    }

}
