/*
 * On Start, sets this action's target type and, when an onDeath interaction is assigned, fires it
 * each time the death-destroy event is raised.
 */
using UnityEngine;

public class ItemActions : ActionBase
{
	public OnTriggerInteraction onDeath;
	public Globals.TargetType ObjectType;
	// Use this for initialization
	void Start ()
	{
		SetTargetType (ObjectType);
		if (onDeath != null) {
			OnDeathEventDestroy += DeathEventDestroy;
		}
	}

	public void DeathEventDestroy(GameObject current){
		onDeath.OnTrigger ();
	}

}
