/*
 * Zone reactor for objects that enter alive. It adds or removes a HUD target, and it can remove
 * the object: it registers the chosen death type, runs death handling at once and forces the
 * health dead.
 */
using UnityEngine;
using Assets.Scripts.Sniper;

public class JERemoveReactor : JEZoneTrigger.ZoneReactor
{
	public enum HUDTargetChange
	{
		Add,
		Remove
	};

	public HUDTargetChange targetGenerationOption = HUDTargetChange.Add;
	public SniperHUDTargetGenerator targetGeneratorEnter = null;
	public bool removeOnEnter = true;
	public Globals.DeathType deathTypeOfRemovedObject = Globals.DeathType.DontRegister;

	public override void OnObjectEntered(ActionBase actionBase, HealthBase healthBase)
	{
		// Dead objects are skipped entirely, so they get no target change and no second death.
		if (healthBase.IsDead)
			return;

		if (targetGeneratorEnter != null)
		{
			if (targetGenerationOption == HUDTargetChange.Add)
			{
				targetGeneratorEnter.GenerateTarget();
			}
			else
			{
				targetGeneratorEnter.RemoveGeneratedTarget();
			}
		}

		if (removeOnEnter)
		{
			actionBase.SetDeathType(deathTypeOfRemovedObject);
			actionBase.OnDeath(0.0f);
			healthBase.ForceDead(deathTypeOfRemovedObject);
		}
	}

	public override void OnObjectExited(ActionBase actionBase)
	{
	}
}
