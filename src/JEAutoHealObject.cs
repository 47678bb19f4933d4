using UnityEngine;
using Assets.Scripts.Base;

//heals a health object over time until it dies
public class JEAutoHealObject : MonoBehaviour 
{
	public HealthBase objectHealthToHeal;
	public float healPerFrame = 10f;
	public bool stopHealing = false;
	public float healPerTime = 10f;
	public float timeSec = 1.0f;
	float lastTime = 0f;

	void OnEnable()
	{
		stopHealing = false;
		ActionBase action;
		Globals.GetActionOnObject(this.gameObject, out action);
		if (action != null)
		{
			//some objects return their health to the healthcontrol object with health functions	
			action.OnDeathEvent -= Died;
			action.OnDeathEvent += Died;
		}
	}

	public void Died()
	{
		stopHealing = true;
	}

	/// <summary>
	/// healPerFrame is added every frame, so the healing rate depends on frame rate.
	/// </summary>
	void Update () 
	{
		if (JEEnginePause.SystemPaused || stopHealing)
			return;
		//needs a gameobject to heal
		if (objectHealthToHeal == null)
			return;
		//boost health by healperframe, which is a rapid heal, it shuts off when the health controller is down.
		objectHealthToHeal.AddHealth(healPerFrame);
		lastTime += Time.deltaTime;
		//no point in overriding healperframe if it doesn't contribue
		float bonusHealPerTime = (healPerTime / timeSec) * lastTime;
		if (bonusHealPerTime > 1)
		{			
			objectHealthToHeal.AddHealth(bonusHealPerTime);

			lastTime = 0f;
		}
	}
}
