/*
 * A serializable resettable pool object holding JETrigger entries, each pairing a
 * UnityEngine.Object with a time. Its Reset override has an empty body.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[System.Serializable]
public class JEOnTriggerInteraction : Assets.Scripts.System.Common.JERecyclePool.JEResetableMonoObject {
    public List<JETrigger> activate = new List<JETrigger>();
    
    [System.Serializable]
    public class JETrigger : UnityEngine.Object
    {
        public Object triggerObject;
        public float time;
    }
    #region Overrides of JEResetableMonoObject

    public override void Reset()
    {
        
    }

    #endregion
}
