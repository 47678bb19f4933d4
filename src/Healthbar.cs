using UnityEngine;
using Assets.Scripts.GUI.NGUI;

//scene specific implementation of the healthbar object. Manages the object specific
//interactions with showing and counting health of an object and triggering particular
//hint texts on feedback. 
public class Healthbar : MonoBehaviour
{
	public GameObject targetLocation;
	public GameObject prefab;
	GameObject cPrefab;
	UISlider cSlider;
	OnTriggerInteraction prefabTrigger;
	public bool createNewPrefab = true;
	public bool onlyVisibleWhenDamaged = false;
	GameObject healthBox;
	Material healthOk;
	Material healthGone;
	public Color healthGood;
	public Color healthBad;
	public Color staminaColor;
	public bool useHealthBar = true;
	public bool showStaminaWhenFull = false;
	public Texture Background;
	public Texture StaminaBackground;
	public float healthPerBox = 20;
	public Vector3 offset = new Vector3(0, 2.3f, 0);
	public float height = 10;
	public float width = 10;
	public bool showStamina = true;
	public float triggerTextEvery = 1;	
	public float textTimeout = 2f;
	public int maxActiveHUDTexts = 3;
	HumanBase humanBase;
	HealthBase healthBase;
	GameObject[] healthBoxes;
	int healthUnits;
	Vector3 left;
	public bool useTextTrigger = false;
	float untilTextTrigger = 0;
	JETextDisplay damageText;
	public Color[] texthealthColor = new Color[]
	{
		Color.red,
		Color.yellow,
		Color.green
	};
	float lastHealth;
	public bool hiddenHealth = false;	
    //runs on start, creates the healthbar GUIObject from prefab.
	void Start () 
	{
		CreateHealthbar();
		// Called before the early return below so the trigger is reset even when text display gets
		// turned off.
		OnTriggerExtensions.ResetTrigger(prefabTrigger);

		damageText = GetComponent<JETextDisplay>();
		// Without a text display only the text feature is turned off; the bar still links to its
		// health below.
		if (useTextTrigger && damageText == null)
		{
			useTextTrigger = false;
		}

		healthBase = (HealthBase)gameObject.GetComponent(typeof(HealthBase));
		ActionBase actionBase;
		if (Globals.GetActionOnObject(gameObject, out actionBase))
		{
			// Unsubscribing first keeps re-running Start from adding Died twice.
			actionBase.OnDeathEvent -= Died;
			actionBase.OnDeathEvent += Died;
		}
		if (healthBase == null)
			throw new UnityException("You need to add a Healthbase-script to the object as well!");

		// HealthBase holds only one bar; a second bar would overwrite the first bar's ResetHealth
		// link.
		if (healthBase.connectedHealthBar != null)		
			throw new UnityException("A healthbar is already connected to this the health at " + healthBase.gameObject.name + " already connected " + healthBase.connectedHealthBar.gameObject.name + " trying connect " + gameObject.name);
		
		healthBase.connectedHealthBar = this;		

		// Rounds up, e.g. 100 max health at 20 per box gives 5 units, and 101 gives 6.
		healthUnits = Mathf.CeilToInt(healthBase.MaxHealth / healthPerBox);

		humanBase = gameObject.GetComponent<HumanBase>();
		if (humanBase == null)
		{
			showStamina = false;
			showStaminaWhenFull = false;
		}
		ResetHealth();

	}

	public void CreateHealthbar()
	{ 
		if (prefab != null && cPrefab == null)
		{
			if (createNewPrefab)
			{
				// The copy goes under the GUI anchor at unit scale, and JEFollowTarget then places
				// it over the target.
				cPrefab = Instantiate(prefab, Vector3.zero, new Quaternion(0, 0, 0, 0)) as GameObject;
				cPrefab.transform.parent = JECameraManager.GUIAnchor.transform;
				cPrefab.transform.localScale = Vector3.one;
				cPrefab.transform.localPosition = Vector3.zero;
			}
			else
			{
				cPrefab = prefab;
			}

			//set follow target.
			var fTargets = cPrefab.GetComponentsInChildren<JEFollowTarget>(true);
			if (fTargets != null && fTargets.Length > 0)
			{
				var fTarget = fTargets[0];
				if (fTarget != null)
				{
					fTarget.target = this.gameObject.transform;
					if (targetLocation != null)
						fTarget.target = targetLocation.transform;
				}
			}
			var componentSlider = cPrefab.GetComponentsInChildren<UISlider>(true);			
			cSlider = componentSlider[0];
			prefabTrigger = cPrefab.GetComponentInChildren<OnTriggerInteraction>();
			OnTriggerExtensions.ResetTrigger(prefabTrigger);


		}
	}

	void OnDisable()
	{		
		if (cPrefab == null)
			return;
		cPrefab.SetActive(false);
	}

	public void ResetHealth()
	{
		lastHealth = healthBase.CurrentHealth;
	}

	void OnEnable()
	{

		//reset trigger
		OnTriggerExtensions.ResetTrigger(prefabTrigger);

		//if the healthvisibilitez is off, make sure the gameobject isn't there
		if (!JEHideHealth.HealthVisible)
		{
			if (cPrefab != null)
				cPrefab.SetActive(false);
			hiddenHealth = true;
		}
		else
		{
			if (cPrefab != null)
				cPrefab.SetActive(true);
			hiddenHealth = false;
		}
	}
	//when the damageable dies, call the particular healthbar to trigger a messages and to shut down on screengui.
	public void Died()
	{
		OnTriggerExtensions.Trigger(prefabTrigger);
		if (cPrefab != null)
			cPrefab.SetActive(false);
	}

	void Update()
	{
		if (healthBase == null)
		{
			enabled = false;
			return;
		}
		//pretty useless code, only run or not run the gameobject dependening on whether the healthvisibility is on or off
		if (!JEHideHealth.HealthVisible)
		{
			if (cPrefab != null)
				cPrefab.SetActive(false);
			hiddenHealth = true;
			return;
		}
		if (hiddenHealth)
		{
			if (cPrefab != null)
				cPrefab.SetActive(true);
			hiddenHealth = false;
		}

		//if not null, update the health percentage
		if (cSlider != null)
		{
			// Fraction of max health; needs MaxHealth not zero.
			cSlider.value = healthBase.CurrentHealth / healthBase.MaxHealth;
		}

		//if there's a hint text associated, and it should trigger, do it!
		if (useTextTrigger)
		{
			untilTextTrigger += Time.deltaTime;
			if (untilTextTrigger >= triggerTextEvery)
			{
				untilTextTrigger = 0;

				float currentHealthDelta = (lastHealth - healthBase.CurrentHealth);
				int healthText = (int)currentHealthDelta;
				// Numbers above 100 are rounded down to tens, e.g. 137 is shown as 130.
				if (healthText > 100)
				{
					float dam = (healthText / 10f);
					healthText = ((int)dam) * 10;
				}

				// Healing or no change shows nothing and keeps lastHealth, so the next shown
				// number covers the whole drop since the last one.
				if (healthText > 0)
				{
					if (damageText != null && damageText.hudText != null)
					{
						if (damageText.hudText.ActiveEntries < maxActiveHUDTexts)
						{
							// The color moves along texthealthColor as more health is lost: none
							// lost picks the first color, all lost the last.
							Color colorToShow = Globals.InterpolateColors((healthBase.MaxHealth - healthBase.CurrentHealth) / healthBase.MaxHealth, texthealthColor);
							damageText.hudText.Add(healthText.ToString(), colorToShow, textTimeout);
						}
						else
							return;
					}
					//object isn't given a proper healthbar to contain the value..
					if (useTextTrigger)
					{
						if (damageText == null || damageText.hudText == null)
						{
							//we flag that we cant trigger hudtexts anymore, and set it back to false
							useTextTrigger = false;
							return;
						}
						
					}

					lastHealth = healthBase.CurrentHealth;
				}

			}
		}
	}
}
