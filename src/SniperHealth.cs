/*
 * Shows the sniper player's health as a row of heart widgets and flashes a screen vignette when
 * damage is taken. Start hooks the death event, checks that HealthBase and the vignette exist,
 * makes the vignette transparent, and can build the hearts at once. Each frame LocalUpdate steps
 * currentHeartIdx toward the heart that matches current health, firing each heart's state trigger
 * only when that state changes. It then compares health with lastHealth to start a rate-limited
 * color flash and screen shake, and sets SniperScope's takingDamage flag while the flash runs.
 * OnDeath unhooks itself, zeroes health and runs one last update.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.System.Common;


public class SniperHealth : MonoBehaviour {
	public static SniperHealth Current;
	
	public bool createHeartsInstant=false;
	private float untilDamageTrigger=0;
	public GameObject heartLocation;
	public GameObject prefabHeart;
	/// <summary>
	/// Health when the last flash began, raised on healing, so damage is measured from there.
	/// </summary>
	private float lastHealth;
	
	public int healthPerHeart=30;
	[HideInInspector]
	public HealthBase healthBase;		
	public UISprite vignette;
	
	[Range(0f,1f)]
	public float maxWidthUsedByHearts = 0.3f;
	
	public List<Limits> limits=new List<Limits>();
	
	public enum Direction {Below, Above}
	
	private int currentHeartIdx=0;
	private int currentState;
	private Color savedColor;
	public Color[] tintHealthColor ={Color.red, Color.yellow, Color.green};
	public bool reCalculateBaseColorOnDamage;
							
	private Color baseColor;
	private Color toBurst;
	private bool bursting;
	private float burstTime;
	private float burstingTime;
	
	/// <summary>
	/// Sampled over the flash duration and clamped to 1. Values above 1 hold the full burst color
	/// for part of the middle of the curve.
	/// </summary>
	public AnimationCurve damageColorBurst = new AnimationCurve(new Keyframe(0f,0f),new Keyframe(0.5f,10f),new Keyframe(1f,0f));
	private List<SniperHeartBinder> hearts=new List<SniperHeartBinder>();	
	public float triggerDamageMaxEvery=1;
	
	[System.Serializable]
	public class Limits
	{	
		public Direction check;
		[Range(0,1)]
		public float percentAmount;
		public OnTriggerInteraction OnReached;
		[HideInInspector]
		public bool Completed;
	}

	
	void Awake()
	{
		// A static reference to the most recently awakened instance.
		Current = this;
		healthBase = gameObject.GetComponent<HealthBase> ();
	}
	
	/// <summary>
	/// Unsubscribes first so it runs once. Zeroing health before LocalUpdate shows the hearts as
	/// broken right away.
	/// </summary>
	public void OnDeath()
	{
		ActionBase actions;
		Globals.GetActionOnObject(gameObject, out actions);
		actions.OnDeathEvent -= OnDeath;
		
		healthBase.CurrentHealth = 0;
		LocalUpdate();
		
		SniperMouse.Death();
	}
	
	// Use this for initialization
	void Start () {
		ActionBase actions;
		Globals.GetActionOnObject(gameObject, out actions);
		actions.OnDeathEvent += OnDeath;

		healthBase = gameObject.GetComponent<HealthBase>();
		if (healthBase == null) {
			throw new UnityException("You need to add a Healthbase-script to the object as well!");
		}
		
		lastHealth = healthBase.CurrentHealth;

		if (vignette == null) {
			throw new UnityException("You need to connect the vignette to the sniperhealth!");
		}
		
		Color color=vignette.color;
		color.a=0;
		vignette.color=color;
		
		// The scope's base and current vignette colors both start as this transparent color.
		SniperScope.instance.baseVignetteColor = SniperScope.instance.vignetteColor = vignette.color;
		savedColor=vignette.color;
		baseColor=savedColor;
		
		if(createHeartsInstant)
		{
			CreateHearts();
		}
	}
	
	/// <summary>
	/// Heart count is MaxHealth/healthPerHeart truncated, so 100 health at 30 per heart gives 3
	/// hearts. The hearts share maxWidthUsedByHearts of the screen width; heart i sits at x =
	/// size*i and z = -i. With fewer than one heart, none are made and LocalUpdate skips the heart
	/// logic. currentHeartIdx starts on the last heart, meaning full health.
	/// </summary>
	public void CreateHearts()
	{
		Vector3 position = Vector3.zero;
		
		int amount = (int) (healthBase.MaxHealth/healthPerHeart);
		float maxSize = maxWidthUsedByHearts * UIRoot.GetPixelSizeAdjustment(heartLocation.gameObject) * Screen.width;
		float size = maxSize / amount;

		for(int i=0;i<amount;i++) {		
			GameObject heart = JERecyclePool.Create(prefabHeart, position, Quaternion.Euler(0,0,0), -1);
			heart.transform.parent = heartLocation.gameObject.transform;
			heart.transform.localScale = Vector3.one;
			
		    Vector3 final;
			Vector3 toPos =Vector3.zero;	
			heart.transform.localPosition = toPos;
			
			final = toPos;
			
			final.x= size*i;
			final.z=-i; // ensure they are stacked up properly
			heart.transform.localPosition=final;
			
			hearts.Add(heart.GetComponent<SniperHeartBinder>());
		}
		currentHeartIdx = amount-1;
	}
	
	// Update is called once per frame
	void Update () {
		LocalUpdate();
	}
	
	
	public void LocalUpdate()
	{
		if(hearts != null && hearts.Count > 0) {
			// Heart index of the last heart that should still hold health, from 0 to
			// hearts.Count-1. Example: 45 of 90 health with 3 hearts gives ceil(0.5*3-1) = 1. At
			// zero health or below it gives -1.
			int targetHeartIdx = Mathf.Max((int) Mathf.Ceil(healthBase.CurrentHealth/healthBase.MaxHealth * hearts.Count-1), -1);
			bool completed=false;
			// Steps currentHeartIdx one heart per pass toward targetHeartIdx and sets each heart
			// it passes. It runs at least once so the current heart gets updated even when the
			// index is unchanged.
			while(targetHeartIdx != currentHeartIdx || !completed)
			{
				
			       // Health at which this heart begins. At index 1 with 30 per heart that is 30,
			       // so 45 health leaves 15, which gives percPer 0.5 and the half state.
			       int heartLossAt = currentHeartIdx*healthPerHeart;
				                                                       
			       float currentHealthBlob = Mathf.Max(healthBase.CurrentHealth - heartLossAt, 0);
				
				float percPer = currentHealthBlob/healthPerHeart;
				
				
				// Index -1 reuses heart 0 so a heart is always at hand.
				SniperHeartBinder currHeart = hearts[Mathf.Max(currentHeartIdx,0)];

				if(currentHeartIdx < 0 && targetHeartIdx < 0)
				{

					completed = true;
				}
				else
				{
					// this happens if we have a 0 or negative health value

					// make sure the heart is at the right state
					if(targetHeartIdx <= 0 && Mathf.Max(currentHeartIdx,0) == 0) 
					{
						if(percPer <= 0)
						{
							if(currHeart.currentState != 1)
							{
								currHeart.onBrokenHeart.Trigger();
								currHeart.currentState =1;	
								Debug.Log("Trigger Broken"+currentHeartIdx);	
							}
						}
						else if(percPer <= 0.50f)
						{
							if(currHeart.currentState != 3)
							{
								currHeart.onHalfBeating.Trigger();
								Debug.Log("Trigger Half beating"+currentHeartIdx);
								currHeart.currentState =3;
							}
						}
						else if (percPer <= 1f)
						{
							if(currHeart.currentState != 5)
							{
								Debug.Log("Trigger Full beating"+currentHeartIdx);
								currHeart.onFullBeating.Trigger();
								currHeart.currentState=5;
							}
						}
					}
					else
					{
						if(percPer <= 0)
						{
							if(currHeart.currentState != 1)
							{
								currHeart.onBrokenHeart.Trigger();
								currHeart.currentState =1;	
								Debug.Log("Trigger Broken"+currentHeartIdx);
							}
						}
						else if(percPer <= 0.50f)
						{
							if(currHeart.currentState != 3)
							{
								currHeart.onHalf.Trigger();
								currHeart.currentState =3;
							}
						}
						else if (percPer <= 1f)
						{
							if(currHeart.currentState != 5)
							{
								currHeart.onFull.Trigger();
								currHeart.currentState=5;
							}
						}
					}
					
					
					// Moving down resets the heart being left to state 0 so its triggers fire
					// again later. Moving up fires onFull on the heart being left, since it is now
					// full.
					if(targetHeartIdx < currentHeartIdx)
					{
						currHeart.currentState=0;
						currentHeartIdx -=1;			
						Debug.Log("Trigger reseting negative");	
						currentState=0;		
					}
					else if( targetHeartIdx > currentHeartIdx)
					{
						currHeart.onFull.Trigger();	
						currHeart.currentState=0;
						currentHeartIdx+=1;
						Debug.Log("Trigger reseting positive");	
						currentState=0;
					} 
					else
					{
						completed=true;
					}
				}
			}
		}
		
		// A new flash starts at most once every triggerDamageMaxEvery seconds; damage taken in
		// between is counted in the next one.
		untilDamageTrigger += Time.deltaTime;
		if(bursting)
		{
			float timeScaled = Mathf.Min(damageColorBurst.Evaluate(burstTime),1);
			Color flash =baseColor*(1-timeScaled)+toBurst*timeScaled;
			vignette.color=flash;
			burstTime+=Time.deltaTime;
			// At the end of the flash the vignette returns to savedColor. With
			// reCalculateBaseColorOnDamage, baseColor becomes savedColor plus 75% of the burst
			// RGB, keeping the current alpha.
			if(burstTime > burstingTime)
			{
				bursting =false;
				SniperScope.instance.takingDamage =false;
				if(reCalculateBaseColorOnDamage)
				{
					baseColor = new Color(savedColor.r+(toBurst.r*0.75f), savedColor.g+(toBurst.g*0.75f), savedColor.b+(toBurst.b*0.75f), vignette.color.a);

				}
				
				vignette.color = savedColor;
			}
		}
		
		// Drops above 100 are rounded down to a multiple of ten, so 137 becomes 130.
		float dealtDamage = lastHealth-healthBase.CurrentHealth;
		int intDamage = (int)dealtDamage;
		if(intDamage > 100)
		{
			float washOut = intDamage/10f;
			intDamage = (int)washOut*10;
		}
		
		if(intDamage > 0 && untilDamageTrigger >= triggerDamageMaxEvery)
		{
			untilDamageTrigger=0;
			burstingTime = damageColorBurst.AnimationCurveTotalTime ();
			// Fraction of health lost, so 40 of 100 gives 0.6. It selects the burst tint from
			// tintHealthColor.
			float toAlpha = (healthBase.MaxHealth-healthBase.CurrentHealth)/healthBase.MaxHealth;
			toBurst=Globals.InterpolateColors(toAlpha,tintHealthColor);
			// During a running flash, the vignette already shows a flashed color, so the earlier
			// base color is kept.
			if(!bursting)
			{
				baseColor = savedColor = vignette.color;
			}
			SniperScope.shake.DoShake(0f, 0.1f);
			SniperScope.instance.takingDamage = true;
			bursting = true;
			burstTime =0;
			lastHealth=healthBase.CurrentHealth;
		}
		
		// Healing raises the reference so later damage is measured from the healed value.
		if(lastHealth < healthBase.CurrentHealth)
		{
			lastHealth=healthBase.CurrentHealth;
		}
	}

}
