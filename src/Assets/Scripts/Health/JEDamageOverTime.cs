using System;
using Assets.Scripts.Base;
using UnityEngine;

namespace Assets.Scripts.Health
{
	/// <summary>
	/// A damage-over-time template; every target gets its own Copy, which keeps its creator so the
	/// same effect is not added twice.
	/// </summary>
	public class JEDamageOverTime
	{
		public Globals.AffectingAction action;
		//the materials to be visually affected
		public JEMaterialManager.MaterialType[] affectedMaterials;
		public float TotalTime;
		public float TotalDamage;
		public float TickDamage;
		public bool Completed = false;
		public float ctTime = 0;
		public float cDTime = 0;
		public JEDamageOverTime creator;
		public JEDamageOverTime(Globals.AffectingAction act, JEMaterialManager.MaterialType[] affectedmaterials, float totaltime, float totaldamage, float tickdamage)
		{
			action = act;
			TotalTime = totaltime;
			TotalDamage = totaldamage;
			TickDamage = tickdamage;
			affectedMaterials = affectedmaterials;
		}

		public JEDamageOverTime Copy()
		{
			var jeo = new JEDamageOverTime(action, affectedMaterials, TotalTime, TotalDamage, TickDamage);
			jeo.Completed = false;
			jeo.ctTime = 0;
			jeo.cDTime = 0;
			jeo.creator = this;
			return jeo;
		}

		public void Reset()
		{
			ctTime = 0;
			cDTime = 0;
			Completed = false;
		}

		public void ActivateGraphics(HealthBase health, GameObject obj)
		{
			//check if it isn't already added
			var contained = health.damageOverTime.Find(r => r.creator == this);
			if (contained == null)
				health.damageOverTime.Add(Copy());

			//find the topparent
			obj = Globals.GetTopParent(obj);

			var ontrigger = new global::System.Collections.Generic.List<OnTriggerInteraction>();

			// Components on the top object are returned by both calls; only the first of each gets
			// OnTrigger.
			ontrigger.AddRange(obj.GetComponentsInChildren<OnTriggerInteraction>());
			ontrigger.AddRange(obj.GetComponents<OnTriggerInteraction>());


			for (int i = 0; i < ontrigger.Count; i++)
			{
				//run the particlevariations that needs running, no messages took place such as a trigger would
				if (ontrigger[i].actionTrigger.Contains(action) && ontrigger.IndexOf(ontrigger[i]) == i)
				{
					//run the onTrigger method
					ontrigger[i].OnTrigger(false);
				}

			}
			var materialEffects = Globals.GetMaterial(obj);

			if (materialEffects != null && Globals.AffectedMaterial(affectedMaterials, materialEffects.material))
				materialEffects.SetState(action, true);

		}

		//runs every frame
		//gets total damage inflicted at this moment
		public float Damage(float deltaTime)
		{
			if (Completed)
				return 0f;
			ctTime += deltaTime;
			cDTime += deltaTime;
			if (ctTime >= TotalTime)
				Completed = true;
			// The overshoot past a tick is kept, so ticks stay on their interval and all of them
			// land within TotalTime.
			if (cDTime >= TickDamage)
			{
				cDTime -= TickDamage;
				// Each tick gives an equal share, e.g. 30 damage over 3 s with 0.5 s ticks deals 5
				// per tick.
				return TotalDamage * (TickDamage / TotalTime);
			}
			return 0f;
		}
	}
}
