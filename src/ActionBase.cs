/*
 * Gives a scene object the shared behaviour the rest of the game talks to: lists of attack slots,
 * points of interest and blocked spots, death handling, and event hooks for push, damage and
 * death. Death runs through OnDeath, which stores the last turn's damage and fires OnDeathEvent.
 * It then tells every attacker holding a slot, removes the slots from the grid, and plays the
 * death effects once, after which the object is handed to OnDeathEventDestroy or simply
 * deactivated. Reset clears death and target state so a pooled object can be reused. The search
 * and movement methods are virtual and return false or do nothing here.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Base;
using static Assets.Scripts.System.Common.JERecyclePool;

public class ActionBase : JEResetableMonoObject
{
	public delegate void Notification();
	public delegate void NotificationFull(GameObject obj);
	
	public enum ActiveState
	{
		None,
		Standing,
		Crouching,
		Crawling
	}
	
	/// <summary>
	/// A point of interest owned by an ActionBase; NeedsUpdate registers it with the owner, whose
	/// Update then polls Inside(null) each frame until it returns true.
	/// </summary>
	public class POILocation
	{
		public POILocation(ActionBase Owner, Vector3 position, Globals.POIType type)
		{
			owner = Owner;
			this.Type = type;
			this.Position = position;
		}
		
		public bool InUse
		{
			get { return User != null; }
		}
		
		public void ClearUpdate()
		{
			owner.RemovePOIForUpdate(this);
		}
		
		public void NeedsUpdate()
		{
			owner.AddPOIForUpdate(this);
		}
		
		/// <summary>
		/// The base versions accept everything, so a plain POILocation registered for update is
		/// dropped on the owner's next Update.
		/// </summary>
		public virtual bool Inside(Animation animation) { return true; }
		public virtual bool Enter(Animation animation) { return true; }
		public virtual bool Exit(Animation animation) { return true; }

		private ActionBase owner;
		
		public Vector3 Position;
		public Globals.POIType Type;
		public GameObject User;
		public Vector3 ReferencePosition;
		public List<GameObject> poiEffects = new List<GameObject>();
	};
	
	/// <summary>
	/// A slot around the owner that MarkAsTaken lets at most one attacker hold at a time.
	/// </summary>
	public class AttackLocation
	{
		public enum RequireAttackType
		{
			Normal,
			Eating
		};
		
		public AttackLocation(ActionBase owner, Vector3 position, RequireAttackType type = RequireAttackType.Normal)
		{
			Owner = owner;
			Position = position;
			AttackType = type;
		}
		
		public RequireAttackType AttackType;
		public ActionBase Owner;
		public Vector3 Position;
		public IAttacker Attacker;
		
		/// <summary>
		/// A free slot reports float.MaxValue, so it compares as farther than any occupied slot.
		/// </summary>
		public float AttackerDistanceSqr
		{
			get {
				if (Attacker == null)
				{
					Attacker = null;
					return float.MaxValue;
				}
				return (Attacker.transform.position - Position).sqrMagnitude;
			}
		}
		
		public bool Occupied
		{
			get {
				return Attacker != null;
			}
		}
		
		/// <summary>
		/// Succeeds when the slot is free or already held by the same attacker, so repeated claims
		/// are harmless; fails only when a different attacker holds it.
		/// </summary>
		public bool MarkAsTaken(IAttacker attacker)
		{
			if (Attacker == attacker)
				return true;
			
			if (Attacker != null)
				return false;
			
			Attacker = attacker;
			return true;
		}
		
		public void UnMark()
		{
			Attacker = null;
		}
	};
	
	public class BlockedLocation
	{
		public Vector3 Position;
		public float Height;
		public float MaxHeight;
		
		public BlockedLocation(Vector3 position, float height)
		{
			Position = position;
			Height = height;
		}
	};
	
	[System.Serializable]
	public class DeathActionEffect
	{
		public Globals.DeathType deathTrigger;
		public GameObject gameObjectToActivate;
		public GameObject gameObjectToDeactivate;
		
		public OnTriggerInteraction onTrigger;
		public int lastTurnDamageNeeded;
		public JESoundClip sound;
		
		public bool useDefaultOnTrigger = true;
	}

	[HideInInspector]
	public ActiveState activeState = ActiveState.Standing;
	public JESoundClip[] deathSound;
	
	private Assets.Scripts.Base.AnimationTransitionManager _transitionManager;
	
	public Assets.Scripts.Base.AnimationTransitionManager TransitionManager {
		get {
			if (_transitionManager == null) {
				_transitionManager = new Assets.Scripts.Base.AnimationTransitionManager(GetComponent<Animation>());
				_transitionManager.owner = this;
			}
			
			return _transitionManager;
		}
	}
	
	private bool notifiedOfDeath;
	
	private int targetType;
	private Globals.TargetType targetTypeEnum;
	
	public Globals.TargetExactType exactType;
	private Globals.DeathType deathType;
	public OnTriggerInteraction onTriggerDeath;
	public bool disableKinematicOnDeath = true;
	public bool shakeOnBirth = false; // when animation pattern is set to birth
	public bool shakeOnDeath = false;
	public float delayShake = 0.5f;
	public float shakeStrength = .3f;
	
	public List<DeathActionEffect> deathEffects;
	
	/// <summary>
	/// Applies every death effect whose trigger equals action and whose lastTurnDamageNeeded is at
	/// most lastTurnDeathDamage. With enable true the deactivate object is hidden, the activate
	/// object shown and the trigger fired; with false the reverse, and the trigger is reset.
	/// Returns true unless a matching effect has useDefaultOnTrigger false, and NotifyDeath uses
	/// this to decide whether onTriggerDeath also fires. Example: with lastTurnDeathDamage 40, an
	/// effect needing 50 is skipped and one needing 30 is applied.
	/// </summary>
	public bool SetState(Globals.DeathType action, bool enable)
	{
		if (deathEffects == null)
			return true;
		
		bool rv = true;
		
		foreach(DeathActionEffect def in deathEffects)
		{
			if (action != def.deathTrigger ||
			    def.lastTurnDamageNeeded > lastTurnDeathDamage)
				continue;
			
			if (rv)
				rv = def.useDefaultOnTrigger;
			
			if (def.gameObjectToDeactivate != null)
				def.gameObjectToDeactivate.SetActive(!enable);
			
			if (def.gameObjectToActivate != null)
				def.gameObjectToActivate.SetActive(enable);
			
			if (def.sound != null)
				def.sound.PlayClip();
			
			// def.onTrigger is used without a null check, so every matching effect needs it
			// assigned.
			if (enable)
				def.onTrigger.Trigger();
			else
				def.onTrigger.ResetTrigger();
		}
		
		return rv;
	}
	
	/// <summary>
	/// Restores every death effect to its pre-death look regardless of trigger or damage threshold,
	/// resetting triggers instantly.
	/// </summary>
	public void ResetStates()
	{
		if (deathEffects == null)
			return;
		
		foreach(DeathActionEffect def in deathEffects)
		{
			if (def.gameObjectToDeactivate != null)
				def.gameObjectToDeactivate.SetActive(true);
			
			if (def.gameObjectToActivate != null)
				def.gameObjectToActivate.SetActive(false);
			
			def.onTrigger.ResetTriggerInstant();
		}
	}
	
	/// <summary>
	/// Returns the object to its living state for reuse; targetType is zeroed so the bits collected
	/// by SetTargetType start over, while targetTypeEnum keeps its last value.
	/// </summary>
	public override void Reset()
	{
		ResetStates();
		
		activeState = ActiveState.Standing;
		deathType = Globals.DeathType.None;
		TransitionManager.objectIsDead = false;
		notifiedOfDeath = false;
		targetType = 0;
		
		onTriggerDeath.ResetTriggerInstant();
	}
	
    // Use this for initialization
	void Start()
	{
	}
	
	public void SetDeathType(Globals.DeathType dType)
	{
		deathType = dType;
	}
	
	/// <summary>
	/// targetTypeEnum keeps only the latest type, while targetType ORs each one in. After calls
	/// with types whose ints are 1 and 4, TargetType reads 5 and TargetEnumType holds the second
	/// type.
	/// </summary>
	public void SetTargetType(Globals.TargetType tType)
	{
		targetTypeEnum = tType;
		targetType |= (int)tType;
	}
    
	public Globals.TargetType TargetEnumType {
		get { return targetTypeEnum; }
	}
	
	public int TargetType {
		get { return targetType; }
	}
	
	public List<BlockedLocation> blockedLocations = new List<BlockedLocation>();
	public List<AttackLocation> attackLocations = new List<AttackLocation>();
	public List<POILocation> poiLocations = new List<POILocation>();
	
	/// <summary>
	/// POIs polled by Update. AddPOIForUpdate does not check for duplicates, and Remove drops only
	/// the first copy.
	/// </summary>
	List<POILocation> needsUpdates = new List<POILocation>();
	
	public void AddPOIForUpdate(POILocation poi)
	{
		needsUpdates.Add(poi);
	}
	
	public void RemovePOIForUpdate(POILocation poi)
	{
		needsUpdates.Remove(poi);
	}

    // Update is called once per frame
	public void Update()
	{
		// Walks backwards so RemoveAt does not shift entries not yet visited; a POI leaves the
		// list as soon as its Inside check returns true.
		for(int i = needsUpdates.Count - 1; i >= 0; i--)
		{
			if (needsUpdates[i].Inside(null))
				needsUpdates.RemoveAt(i);
		}
		
		// Reading TransitionManager here creates the manager on the first frame if nothing else
		// has.
		TransitionManager.Update();
	}
    
	/// <summary>
	/// Returns a new list of POIs whose type shares at least one bit with the mask; a mask of 0
	/// yields an empty list.
	/// </summary>
	public List<POILocation> GetPOIByBitmask(int typeBitmask)
	{
		var rv = new List<POILocation>();
		
		for(int i = 0; i < poiLocations.Count; i++)
		{
			if (((int)poiLocations[i].Type & typeBitmask) != 0)
				rv.Add(poiLocations[i]);
		}
		
		return rv;
	}
    
	[HideInInspector]
	public int interactsWithPOITypes = 0;
	
	public List<POILocation> GetPOIByType(Globals.POIType type)
	{
		return GetPOIByBitmask((int)type);
	}
    
	/// <summary>
	/// Only slots currently held get the event; the slots are not unmarked here.
	/// </summary>
	public void InformAttackersOfDeath()
	{
		for(int i = 0; i < attackLocations.Count; i++)
		{
			if (attackLocations[i].Attacker != null)
				attackLocations[i].Attacker.TargetDeadEvent();
		}
	}
    
	public void RemoveAttackLocationsOnGrid()
	{
		for(int i = 0; i < attackLocations.Count; i++)
			GridManager.Singleton.RemoveAttackLocation(attackLocations[i]);
	}
	
	public void AddAttackLocationsOnGrid()
	{
		for(int i = 0; i < attackLocations.Count; i++)
			GridManager.Singleton.AddAttackLocation(attackLocations[i]);
	}
	
    public virtual bool OnLeftClick()
	{ // returns if we should notifiy the callbacks
		return false;
	}
    
	public Notification OnPushEvent;
	
	public virtual void OnPush(float strength, Vector3 direction)
	{
		if (OnPushEvent != null)
			OnPushEvent();
	}
	
	public Notification OnDamageEvent;
    
	public virtual void OnDamage(float damage)
	{
		if (OnDamageEvent != null)
			OnDamageEvent();
	}
    
	public Notification OnDamageCompleteEvent;

	public virtual void OnDamageComplete()
	{
		if (OnDamageCompleteEvent != null)
			OnDamageCompleteEvent();
	}
    
	public Notification OnDeathCompleteEvent;
    
	/// <summary>
	/// Fires the completion event, then hands the object to the destroy callback if one is set,
	/// otherwise just deactivates it.
	/// </summary>
	public virtual void OnDeathComplete()
	{
		if (OnDeathCompleteEvent != null)
			OnDeathCompleteEvent();
        
		if (OnDeathEventDestroy != null)
			OnDeathEventDestroy(this.gameObject);
		else
			gameObject.SetActive(false);
	}

	public NotificationFull OnDeathEventDestroy;
	public Notification OnDeathEvent;

	protected float lastTurnDeathDamage;

	public virtual void OnPreDeath()
	{
		
	}

	/// <summary>
	/// Runs the same attacker and grid cleanup as DoDeathActions, but without events or death
	/// effects.
	/// </summary>
	public void RemoveFromGridAndDisablePhysics()
	{
		InformAttackersOfDeath();
		RemoveAttackLocationsOnGrid();
	}

	/// <summary>
	/// Listeners hear OnDeathEvent first, then attackers are told and the slots leave the grid,
	/// then NotifyDeath plays the effects.
	/// </summary>
	public void DoDeathActions()
	{
		if (OnDeathEvent != null)
			OnDeathEvent();
        
		InformAttackersOfDeath();
		RemoveAttackLocationsOnGrid();
		NotifyDeath();
	}
    
	public void RemoveObject()
	{
		InformAttackersOfDeath();
		RemoveAttackLocationsOnGrid();
        gameObject.SetActive(false);
	}
    
	/// <summary>
	/// Guarded by notifiedOfDeath so effects, sound and statistics happen at most once per life,
	/// until Reset clears the flag. Marking the manager dead makes later TransitionToState calls
	/// return false.
	/// </summary>
	void NotifyDeath()
	{
		if (notifiedOfDeath == false)
		{
			if (TransitionManager != null)
				TransitionManager.objectIsDead = true;
			
			if (shakeOnDeath)
				SniperScope.shake.DoShake(delayShake, shakeStrength);
			
            // Picks one clip at random; Unity's integer Random.Range excludes the upper bound, so
            // every index is valid.
            if (deathSound != null && deathSound.Length > 0)
				deathSound[Random.Range(0, deathSound.Length)].PlayClip();
                
            if (SetState(deathType, true))
                onTriggerDeath.Trigger();
			
			GlobalStatistics.RegisterDeath(new GlobalStatistics.DeathDescriptor(targetTypeEnum, deathType, exactType));
			notifiedOfDeath = true;
		}
	}
	
	/// <summary>
	/// lastTurnDamage must be stored before DoDeathActions, because SetState compares it with each
	/// effect's threshold.
	/// </summary>
	public virtual void OnDeath(float lastTurnDamage)
	{
		lastTurnDeathDamage = lastTurnDamage;
		
		DoDeathActions();
        
        if (OnDeathEventDestroy != null)
			OnDeathEventDestroy(this.gameObject);
		else
			gameObject.SetActive(false);
	}
    
	public virtual bool FindClosestAttackSpace(Vector3 attackPosition, out AttackLocation location)
	{
		location = null;
		return false;
	}
    
	public virtual bool FindClosestPOIOfType(Vector3 position, int bitmask, out POILocation location)
	{
		location = null;
		return false;
	}
    
	/// <summary>
	/// Converts the enum to its int value so overrides only need to handle the bitmask form.
	/// </summary>
	public bool FindClosestPOIOfType(Vector3 position, Globals.POIType type, out POILocation location)
	{
		return FindClosestPOIOfType(position, (int)type, out location);
	}
    
	public virtual bool GoToAndUsePOI(POILocation poiLoc)
	{
		return false;
	}
    
	public virtual bool GoToPosition(Vector3 position)
	{
		return false;
	}
    
	public virtual void UnBlockSpace() { }
	public virtual void BlockSpace() { }
}
