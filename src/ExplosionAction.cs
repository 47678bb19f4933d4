/*
 * Applies an explosion around the owner's position each time the component is enabled. It plays
 * the sound, finds colliders within radius, and fires matching OnTriggerInteraction components
 * once per top-level parent. Unless the object is excluded by target type, it then applies damage
 * scaled by distance, changes material state and adds a physics push. Colliders that share the
 * owner's rigidbody are skipped.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Assets.Scripts.Base;

public class ExplosionAction : MonoBehaviour
{
	/// <summary>
	/// An exclusion that needs both a matching target-type bit and an equal exact type, so it is
	/// narrower than an entry in excludes.
	/// </summary>
	[Serializable]
	public class Group
	{
		public Globals.TargetType excludes;
		public Globals.TargetExactType excludesExact;
	}
	public GameObject owner;
	public Globals.AffectingAction triggerActionOnInteraction = Globals.AffectingAction.Explosion;
	public Globals.DeathType deathType = Globals.DeathType.Explosion;
	public Globals.TargetType[] excludes;
	public Group[] groupExcludes;
	public float radius = 10.0f;
	public float strength = 10.0f;
	public bool pushPhysical = true;
	public bool doDamage = true;
	public float damageCenter = 1000;
	/// <summary>
	/// The curve is evaluated at distance divided by radius, capped at 1. For example, 7.5 units
	/// away with a radius of 10 gives 0.75, which maps to 0.5 × 1000 = 500 damage.
	/// </summary>
	public AnimationCurve damageBasedOnDistance = new AnimationCurve(new Keyframe[]{new Keyframe(1, 0f), new Keyframe(0.75f, 0.5f), new Keyframe(0.35f, 0f)});
	public JEMaterialManager.MaterialType[] affectedMaterials = null;
	public JESoundClip explosionSound;

	private void OnEnable()
	{
		// Without an owner the explosion centre and the rigidbody comparison below would have
		// nothing to refer to.
		if(owner == null)
			owner = gameObject;

		JEBindToObjectByPositionOnly bindToPosition = gameObject.GetComponent<JEBindToObjectByPositionOnly>();
		if (bindToPosition != null)
			bindToPosition.BindToPosition();

        if (explosionSound != null)
            explosionSound.PlayClip();
		List<GameObject> affectedList = new List<GameObject>();
		Collider[] blowStuff = Physics.OverlapSphere(owner.transform.position, radius);
		for (int i = 0; i < blowStuff.Length; i++) {
			if(blowStuff[i].gameObject == null) continue;
			
			GameObject validParent = Globals.GetTopParent(blowStuff[i].gameObject);
			// This skips the whole rest of the loop, so only the first collider found per
			// top-level parent gets triggers, damage and push.
			if(affectedList.Contains(validParent))
				continue;
			affectedList.Add(validParent);
			List<OnTriggerInteraction> onInts = new List<OnTriggerInteraction>();
			onInts.AddRange(validParent.GetComponentsInChildren<OnTriggerInteraction>(false));
			onInts.AddRange(validParent.GetComponents<OnTriggerInteraction>());
			// The parent's own components come in both lists; only the first of each is triggered.
			for (int j = 0; j < onInts.Count; j++)
				if (onInts[j].actionTrigger.Contains(triggerActionOnInteraction) && onInts.IndexOf(onInts[j]) == j)
					onInts[j].OnTrigger(false);
			
			// Colliders without a rigidbody always pass; ones with a rigidbody pass unless it is
			// the owner's own.
			if(blowStuff[i].GetComponent<Rigidbody>() == null || owner.GetComponent<Rigidbody>() != blowStuff[i].GetComponent<Rigidbody>())
			{
				if (doDamage)
				{
					if (excludes != null || groupExcludes != null)
					{
						ActionBase action;
						// Exclusions apply only to objects that carry an ActionBase; objects
						// without one are always damaged.
						if (Globals.GetActionOnObject(blowStuff [i].gameObject, out action))
						{
							bool skip = false;
							if(excludes != null)
							{
								for (int e = 0; e < excludes.Length; e++)
								{
									// A bitwise AND, so any flag shared with an excluded type is
									// enough to skip the object.
									if ((action.TargetType & (int)excludes [e]) != 0)
									{
										skip = true;
										break;
									}
								}
							}
							if(groupExcludes != null)
							{
								for (int g = 0; g < groupExcludes.Length; g++)
								{
									if((action.TargetType & (int)groupExcludes[g].excludes) != 0)
									{
										if(action.exactType == groupExcludes[g].excludesExact)
										{
											skip = true;
											break;
										}
									}
								}
							}
							// Skipping here also skips the physical push, not just the damage.
							if (skip) continue;
						}
					}
					HealthBase hb;
					JEMaterial jemat = Globals.GetMaterial(blowStuff [i].gameObject);

					if (Globals.GetHealthOnObject (blowStuff [i].gameObject, out hb)) {
						HealthZoneDamage zoneDamage = hb.GetHealthDamageZone();
						// Distance is measured to the collider's GameObject position, not to the
						// nearest point on the collider.
						float damage = damageBasedOnDistance.Evaluate(Mathf.Min(1, Mathf.Abs(Vector3.Distance(blowStuff[i].gameObject.transform.position, owner.transform.position))/ radius)) * damageCenter;
						if (zoneDamage == null) {
							hb.DoDamage (damage);
						} else {
							// The zone-damage path is the only one that carries the death type.
							zoneDamage.CarryDeath = deathType;
							zoneDamage.Damage = damage;
							hb.DoDamage (zoneDamage);
						}
					} 
					// The material state is set even when the object has no health.
					if(jemat != null && Globals.AffectedMaterial(affectedMaterials, jemat.material))
						jemat.SetState(triggerActionOnInteraction, true);
				}
				if (pushPhysical && blowStuff[i].GetComponent<Rigidbody>() != null)
				{
					blowStuff[i].GetComponent<Rigidbody>().AddExplosionForce(strength, owner.transform.position, radius);
				}
			}
		}
	}
}
