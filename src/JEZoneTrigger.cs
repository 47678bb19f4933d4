/*
 * A wave goal that watches the grid squares inside its sphere collider's radius. On each occupant
 * change of the chosen kind, it records matching objects for each target entry. When any entry
 * reaches its count, it fires onChange and marks itself triggered. On entry it also notifies every
 * reactor. In Once mode it ignores changes after the first trigger. Reset drops everything and
 * subscribes again.
 */
using UnityEngine;
using System.Collections.Generic;

#region Security

using System;
using Assets.Scripts.System.Security;


#endregion

// Triggers based off of objects entering a zone

[RequireComponent(typeof(SphereCollider))]
public class JEZoneTrigger : JEWaveManager.WaveGoalBehaviour
{
	/// <summary>
	/// Receives objects entering or leaving a triggered zone. Only the entry path calls these in
	/// this class.
	/// </summary>
	public abstract class ZoneReactor : MonoBehaviour
    {
        // Trigger if object enters zone or exits zone
        public abstract void OnObjectEntered(ActionBase actionBase, HealthBase healthBase);
        public abstract void OnObjectExited(ActionBase actionBase);
    };

    [System.Serializable]
    public class JETargetCount
    {
        public Globals.TargetType tt;
        public Globals.TargetExactType tet;

        [LabelAttribute("Number of objects required to enter/leave before trigger")]
        public int reactionCount;
        public bool triggered;
        /// <summary>
        /// Holds distinct objects and is only cleared by Reset, so objects that have left still
        /// count.
        /// </summary>
        public List<GameObject> matches = new List<GameObject>();

        public List<ZoneReactor> reactor = new List<ZoneReactor>();
    }

    SphereCollider size;
    public State changeTrigger = State.Entered;
    public Trigger frequency = Trigger.Once;

	public List<JETargetCount> reactors  = new List<JETargetCount>();
    public List<GridSquare> addedOn = new List<GridSquare>();

    public OnTriggerInteraction onChange = null;
    public bool triggered = false;

    /// <summary>
    /// Adds the object to every entry whose target type matches and whose exact type matches, with
    /// None matching any exact type. Returns true if any such entry has reached its count. Objects
    /// without an ActionBase return false. Example: with reactionCount 2, the first match gives
    /// false and the second gives true.
    /// </summary>
    public bool CheckObject(GameObject obj)
    {
        ActionBase actionBase;
        bool found = Globals.GetActionOnObject(obj, out actionBase);
        bool satisfied = false;
        if (!found)
            return false;
        foreach ( JETargetCount jt in reactors )
        {
            if ( actionBase.TargetEnumType == jt.tt )
            {
                if ( jt.tet == Globals.TargetExactType.None || actionBase.exactType == jt.tet )
                {
                    if(!jt.matches.Contains(obj))
                    {
                        jt.matches.Add(obj);
                    }
                    if(jt.matches.Count >= jt.reactionCount )
                    {
                        satisfied = true;
                    }
                }
            }
        }
        return satisfied;
    }

	public void ModifiedOccupants(GridSquare g, GameObject changed, GridSquare.GridChange changeType)
	{
        // A Once zone that has fired ignores all later changes until Reset.
        if(triggered && frequency == Trigger.Once )
            return;

        // Trigger every object that entered
        if ( changeTrigger == State.Entered 
            && changeType == GridSquare.GridChange.Added)
        {
            if(CheckObject(changed))
            {
                if (onChange != null && !onChange.IsRunning)
                    onChange.Trigger();
                ActionBase actionBase;
                HealthBase healthBase;
                bool found = Globals.GetActionOnObject(changed, out actionBase);
                bool foundhp = Globals.GetHealthOnObject(changed, out healthBase);
                // Reactors of every entry are notified, not only those of the entries that
                // matched.
                foreach (JETargetCount jt in reactors)
                {
                    foreach (ZoneReactor reactor in jt.reactor )
                    {
                        reactor.OnObjectEntered(actionBase,healthBase);
                    }
                }
                triggered = true;
            }
        }
        else if ( changeTrigger == State.Exit && changeType == GridSquare.GridChange.Removed)
        {
            if ( CheckObject(changed))
            {
                if (onChange != null && !onChange.IsRunning)
                    onChange.Trigger();
                triggered = true;
            }
        }
    }

    /// <summary>
    /// Unsubscribing and clearing addedOn let Start build the square list again without double
    /// subscriptions.
    /// </summary>
    void OnDisable()
    {
		foreach (GridSquare g in addedOn) {
			g.OnModified -= ModifiedOccupants;
		}
        addedOn.Clear();
	}

    /// <summary>
    /// The first subscription is made by Start; a zone enabled again after OnDisable subscribes anew.
    /// </summary>
    void OnEnable()
    {
        // size is still null before the first Start, and Start does the first subscription, so
        // this call only acts on later re-enables.
        if (size != null)
            Start();
    }

	public enum State
    {
        Entered,
        Exit
    }

	public enum Trigger
    {
        Once,
        Always
    }

    void Start()
    {
        size = gameObject.GetComponent<SphereCollider>();
        // Example: radius 5 and GridSpacing 2 give actualSize = 5*2/2*0.5 = 2.5, s = 3 and max =
        // 2.5^2 = 6.25.
        float actualSize = size.radius * 2.0f / Globals.GridSpacing * 0.5f;
        int s = (int)(actualSize+0.5f); // round off to int
        Vector3 pos = gameObject.transform.position;
        Vector2 gp = GridManager.GetGridPositionFromPosition(ref pos);
		
		float max = actualSize * actualSize;

		// Offsets run from -s to s-1 and are kept when strictly inside radius squared. With s = 3
		// and max = 6.25, (2,1) with 5 is kept, and (2,2) with 8 is dropped.
		for(int i = -s; i < s; i++)
		{
			for ( int j = -s; j < s; j++ )
			{
				Vector2 pos2 = new Vector2(i, j);
				if(pos2.sqrMagnitude < max)
				{
					GridSquare square;
					// Offsets that fall outside the grid have no square and are skipped.
					if(GridManager.TryGetSquare(pos2+gp, out square))
					{
						square.OnModified += ModifiedOccupants;
					    addedOn.Add(square);
                    }
				}
			}		
		}
	}

    /// <summary>
    /// The wave goal counts as done once the zone has fired.
    /// </summary>
    public override bool IsComplete
    {
        get
        {
            return triggered;
        }
    }

    /// <summary>
    /// Drops all square subscriptions and counts, and an active zone subscribes again.
    /// </summary>
    public override void Reset()
    {
        // Unsubscribing comes first, so the re-enable below does not subscribe twice. A zone that
        // is not active stays unsubscribed.
        OnDisable();
        triggered = false;
        foreach(JETargetCount jt in reactors)
        {
            jt.matches.Clear();
        }
        if (isActiveAndEnabled)
            OnEnable();
    }
}
