/*
 * Runs one HUD skill button: a click starts the skill, per-frame updates end it, and a recharge
 * makes it ready again. The usage form picks the path. Duration skills switch SniperScope,
 * time-scale or coin settings on for duration seconds and then drain activeTime back to 0. Scope
 * skills arm weapon modifiers for MaxBullets shots and refill cDuration. hookedOnScope is the
 * on/off toggle for every form. wasActive stays set until the recharge finishes, which blocks a
 * restart. Awake registers each binder in GlobalStatistics.guiBinderSkills, keyed by skill, and
 * Update drives SkillUpdates and the timers.
 */
using System.Collections.Generic;
using Assets.Scripts.Base;
using Assets.Scripts.Health;
using Holoville.HOTween;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class JEGUISkillBinder : MonoBehaviour
{
    //Skills related
    public static float RecoverModifier = 1f;
    /// <summary>
    /// Shared by every binder and added to each one's fireTriggerNbrBullets through MaxBullets.
    /// </summary>
    public static int skillBulletExtra = 0;
    public GlobalStatistics.JESkill.UsageForm usage;
    public GlobalStatistics.JESkill.Skills skill;

    //Shared by all
    public OnTriggerInteraction Active;
    public OnTriggerInteraction DeActivate;

    public OnTriggerInteraction GlowWhenReady;
    public OnTriggerInteraction ShowValue;
    public OnTriggerInteraction HideValue;

    public UILabel valueLabel; //The number
    public UISlider durationSlider;
    public ButtonClicked buttonClicked;

    //Duration
    public GameObject itemUsedBySkill;
    public bool disableNumberWhenRefreshing = false;
    private bool selected = false;
    public float cooldownDuration;    
    [HideInInspector]
    public int localKey = 0;

    /// <summary>
    /// True while the skill is switched on, whatever the usage form; the change methods flip it
    /// only after an activation, or after a deactivation called with click false.
    /// </summary>
    private bool hookedOnScope;



    /// <summary>
    /// Next key slot that Start hands out. Every Awake resets it to 0, so a scene's binders are
    /// numbered from 0 in the order their Start runs.
    /// </summary>
    private static int keyBinder = 3;

    //Duration
    public float duration;    
    public bool useVignette;
    public Color vignetteColor;
    /// <summary>
    /// activeTime at the last grenade throw; -1 means no throw yet in this activation.
    /// </summary>
    private float lastTime = -1;
    /// <summary>
    /// Seconds of use: it climbs while the skill is active and drains while it is not. A Duration
    /// skill can only restart once this is back to 0.
    /// </summary>
    private float activeTime = 0;

    //Cooldown
    private float cDuration = 0;

    private float cBulletDuration = 0;
    public int fireTriggerNbrBullets;

    /// <summary>
    /// Shots allowed per Scope use, e.g. fireTriggerNbrBullets 3 plus skillBulletExtra 1 gives 4.
    /// </summary>
    public int MaxBullets
    {
        get { return fireTriggerNbrBullets + skillBulletExtra; }
    }

    /// <summary>
    /// Shots (or repeat clicks for InstantUse) counted in the current use; the count returns to 0
    /// when a Scope skill's cooldown completes.
    /// </summary>
    private int firedBullets = 0;
    private bool skillActive = false;
    /// <summary>
    /// Set on activation and cleared only when SkillUpdates sees the recharge complete; until then
    /// ScopeChange and InstantEffectChange refuse a new start.
    /// </summary>
    private bool wasActive = false;

    //Damage related
    public float damage = 100;

    public float damageTime = 30;
    public Globals.TargetType[] TargetTypes = new Globals.TargetType[] { Globals.TargetType.Zombie, Globals.TargetType.Item };

    /// <summary>
    /// Created on the first WoundingShot use and reused, so later edits to damage or damageTime do
    /// not reach it.
    /// </summary>
    private JEDamageOverTime damageOverTimeSkill = null;
    /// <summary>
    /// WeaponRecoveryFactor saved before GangsterFrenzy scales it, so deactivation can restore the
    /// exact value.
    /// </summary>
    private float lastWeaponRecoveryFactor;

    void Awake()
    {
        // Awake assigns a handler on buttonClicked just below, so a missing reference stops here
        // with the object's name.
        if (buttonClicked == null)
            throw new UnityException("Please check the variables on the JEGUISkillBinder-script on " + gameObject.name);
        JEGUISkillBinder alreadyExisting;
        // Only one binder per skill is kept in the global map; an older one is hidden and
        // replaced (one destroyed with its scene is only replaced).
        if (GlobalStatistics.guiBinderSkills.TryGetValue(skill, out alreadyExisting) && alreadyExisting != null)
        {
            alreadyExisting.gameObject.SetActive(false);
        }

        // Remove succeeds for a hidden or a destroyed predecessor alike, so the Add below never
        // meets a duplicate key.
        if (GlobalStatistics.guiBinderSkills.Remove(skill))
            Debug.Log("Removing " + skill + " and replacing with new instance, should only be seen on level change");
        GlobalStatistics.guiBinderSkills.Add(skill, this);
        // Plain assignment: this replaces any earlier click handler on the button instead of
        // adding another.
        buttonClicked.OnFullButtonClick = NotificationStatus;

        // Resets the shared counter on each Awake, so Start numbers slots afresh in every scene.
        keyBinder = 0;
    }
    
    void Start()
    {
        OnTriggerExtensions.Trigger(GlowWhenReady);
        if (usage == GlobalStatistics.JESkill.UsageForm.Scope)
        {
            OnTriggerExtensions.Trigger(ShowValue);
            // Scope skills begin with a full cooldown, so they are usable at once.
            cDuration = duration;
        }
        if (localKey <= 0)
        {
            localKey = keyBinder;
            keyBinder++;
        }
    }

    /// <summary>
    /// Clicked is not passed on: every click sends true, so a click can start a skill but cannot
    /// end it. Endings come from SkillUpdates, which calls with false.
    /// </summary>
    private void NotificationStatus(ButtonClicked sender, bool Clicked)
    {
        if (usage == GlobalStatistics.JESkill.UsageForm.Scope)
        {
            ScopeChange(true);
        }
        else if (usage == GlobalStatistics.JESkill.UsageForm.Duration)
        {
            DurationChanged(true);
        }
        else if (usage == GlobalStatistics.JESkill.UsageForm.InstantUse)
        {
            InstantEffectChange(true);
        }
    }

    public void UpdateDurationSkills()
    {
        // A fresh activation restarts activeTime from 0, below the previous run's lastTime; -1
        // lets the first grenade fly at once.
        if (lastTime > activeTime)
            lastTime = -1;
        switch (skill)
        {
            case GlobalStatistics.JESkill.Skills.GrenadeRain:
                // One throw each time activeTime crosses a whole second: at 0.02, 0 > -1 throws;
                // then nothing until 1.0, where 1 > 0.02; then 2.0, and so on.
                if ((int) activeTime > lastTime)
                {
                    lastTime = activeTime;
                    // Target is 15 to 30 units ahead of SniperMouse, moved up to 5 units sideways,
                    // with y set to the sampled ground height; the throw starts 1 unit above
                    // SniperMouse.
                    Vector3 pos = SniperMouse.Singleton.gameObject.transform.position + SniperMouse.Singleton.gameObject.transform.forward*Random.Range(15.0f, 30.0f);
                    Vector2 randPos = Random.insideUnitCircle;
                    pos.x += randPos.x*5.0f;
                    pos.z += randPos.y*5.0f;
                    pos.y = Globals.SampleHeight(pos);
                    SniperItemThrower.ThrowItem(GlobalStatistics.JEItem.UsableItems.Grenade,                        
                    SniperMouse.Singleton.gameObject.transform.position + new Vector3(0,1,0),pos);                    
                }
                break;
            case GlobalStatistics.JESkill.Skills.Focus:
                // Re-applied every frame as a cap: it lowers a higher time scale back to 0.5 but
                // keeps any lower one.
                Time.timeScale = Mathf.Min(0.5f, Time.timeScale);
                break;
            case GlobalStatistics.JESkill.Skills.GangsterFrenzy:
                Time.timeScale = Mathf.Min(0.75f, Time.timeScale);
                
                break;
        }
    }

    public void DurationChanged(bool click)
    {
        if (!hookedOnScope)
        {     
            // Still in use or still recharging: a Duration skill needs activeTime drained to
            // exactly 0.
            if (activeTime > 0)
            {
                return;
            }
            selected = true;                    
            OnTriggerExtensions.Trigger(Active);
            ActivateDuration();  
            skillActive = true;
            wasActive = true;
        }
        else if (click == false)
        {
            // Reached only with click false from the timed expiry; a click while the skill is
            // active falls to the else and changes nothing.
            selected = false;
            OnTriggerExtensions.Trigger(DeActivate);
            DeActivateDuration();            
            skillActive = false;            
        }
        else
            return;
        hookedOnScope = !hookedOnScope;
    }

    public void ActivateDuration()
    {
        // Applies the colour only when useVignette is set; DeActivateDuration restores
        // baseVignetteColor under the same flag.
        if (useVignette)
            SniperScope.instance.vignetteColor = vignetteColor;
        switch (skill)
        {
            case GlobalStatistics.JESkill.Skills.AutoAim1:
                SniperScope.instance.ActivateGroup(skill, true, "TorsoBox");
                SniperScope.instance.activateAutoAim = true;
                break;
            case GlobalStatistics.JESkill.Skills.AutoAim2:
                SniperScope.instance.ActivateGroup(skill, true, "HeadBox");
                SniperScope.instance.activateAutoAim = true;
                break;
            case GlobalStatistics.JESkill.Skills.InfiniteAmmo:
                SniperScope.instance.consumeAmmo = false;
                break;
            case GlobalStatistics.JESkill.Skills.Focus:
                Time.timeScale = 0.5f;
                break;
            case GlobalStatistics.JESkill.Skills.GoldDigger:
                // DeActivateDuration sets both values back to 1.
                JECoin.spawnProbabilityAmount = 1.1f;
                JECoin.spawnProbability = 0;                
                break;
            case GlobalStatistics.JESkill.Skills.LuckyShot:
                // Stores the value Globals.SetupBits builds from TargetTypes (Zombie and Item by
                // default); deactivation writes 0.
                SniperScope.instance.targetTypesForLuckyBullets = Globals.SetupBits(TargetTypes);
                break;
            case GlobalStatistics.JESkill.Skills.GangsterFrenzy:
                Time.timeScale = 0.75f;
                SniperScope.instance.consumeAmmo = false;
                // E.g. a factor of 2.0 becomes 1.5 and is restored to 2.0. Activation and
                // deactivation alternate through hookedOnScope, so the saved value is not
                // overwritten in between.
                lastWeaponRecoveryFactor = SniperScope.instance.WeaponRecoveryFactor;
                SniperScope.instance.WeaponRecoveryFactor *= 0.75f;
                SniperScope.instance.NotifiyWeaponOfChange();
                break;
            case GlobalStatistics.JESkill.Skills.DeathMark:
                SniperScope.instance.ActivateGroup(skill, true, "DeathMark");
                break;
        }
    }

    /// <summary>
    /// Undoes ActivateDuration case by case. Focus and GangsterFrenzy reset timeScale to 1, not to
    /// whatever value came before.
    /// </summary>
    public void DeActivateDuration()
    {
        if (useVignette)
            SniperScope.instance.vignetteColor = SniperScope.instance.baseVignetteColor;
        switch (skill)
        {
            case GlobalStatistics.JESkill.Skills.LuckyShot:
                SniperScope.instance.targetTypesForLuckyBullets = 0;
                break;
            case GlobalStatistics.JESkill.Skills.AutoAim1: 
                SniperScope.instance.activateAutoAim = false;                
                SniperScope.instance.ActivateGroup(skill, false, "TorsoBox");
                break;
            case GlobalStatistics.JESkill.Skills.AutoAim2:
                SniperScope.instance.activateAutoAim = false;                         
                SniperScope.instance.ActivateGroup(skill, false, "HeadBox");
                break;
            case GlobalStatistics.JESkill.Skills.InfiniteAmmo:
                SniperScope.instance.consumeAmmo = true;
                break;
            case GlobalStatistics.JESkill.Skills.GangsterFrenzy:
                Time.timeScale = 1f;
                SniperScope.instance.consumeAmmo = true;
                SniperScope.instance.WeaponRecoveryFactor = lastWeaponRecoveryFactor;
                SniperScope.instance.NotifiyWeaponOfChange();
                break;
            case GlobalStatistics.JESkill.Skills.Focus:
                Time.timeScale = 1.0f;
                break;
            case GlobalStatistics.JESkill.Skills.GoldDigger:
                JECoin.spawnProbabilityAmount = 1f;
                JECoin.spawnProbability = 1.0f;
                break;
            case GlobalStatistics.JESkill.Skills.DeathMark:
                SniperScope.instance.ActivateGroup(skill, false, "DeathMark");
                break;
            case GlobalStatistics.JESkill.Skills.GrenadeRain:
                break;
        }
    }

    public void ActivateInstant()
    {
        switch (skill)
        {
                
        }
    }

    public void DeActivateInstant()
    {
        switch (skill)
        {
            case GlobalStatistics.JESkill.Skills.GrenadeRain:
                break;
        }
    }

    public void ScopeChange(bool clicked)
    {
        if (!hookedOnScope)
        {
            // A use that has ended but not yet recharged keeps wasActive set, so the click is
            // ignored.
            if (wasActive)
                return;
            selected = true;
            SniperScope.instance.OnFireWeapon += this.BulletFired;
            // Drops a PreFireBullet still pending from the previous use; left in place, it would
            // clear the modifiers ActivateFire is about to set at the next pre-fire.
            SniperScope.instance.OnPreFireWeapon -= this.PreFireBullet;
            ActivateFire();

            OnTriggerExtensions.Trigger(Active);

            skillActive = true;
            wasActive = true;
        }
        else if (clicked == false)
        {
            selected = false;
            skillActive = false;
            // The remove-then-add pair keeps a single PreFireBullet subscription, which clears the
            // modifiers at the next shot's pre-fire and then unsubscribes itself.
            SniperScope.instance.OnFireWeapon -= this.BulletFired;
            SniperScope.instance.OnPreFireWeapon -= this.PreFireBullet;
            SniperScope.instance.OnPreFireWeapon += this.PreFireBullet;
            OnTriggerExtensions.Trigger(DeActivate);
        }
        else
            return;
        hookedOnScope = !hookedOnScope;
    }

    public void InstantEffectChange(bool clicked)
    {
        if (!hookedOnScope)
        {
            // A click before the previous use has recharged only counts up firedBullets.
            if (wasActive)
            {
                firedBullets++;
                return;
            }
            selected = true;
            ActivateInstant();

            OnTriggerExtensions.Trigger(Active);

            skillActive = true;
            wasActive = true;
        }
        else if (clicked == false)
        {
            selected = false;
            skillActive = false;
            DeActivateInstant();
            OnTriggerExtensions.Trigger(DeActivate);
        }
        else
            return;
        hookedOnScope = !hookedOnScope;
    }

    public void ActivateFire()
    {
        switch (skill)
        {
            case GlobalStatistics.JESkill.Skills.DoubleShot:
                SniperScope.instance.repeatFireTimes = 2;
                break;
            case GlobalStatistics.JESkill.Skills.CriticalHit:
                SniperScope.instance.nextHitCritical = true;  
                break;
            case GlobalStatistics.JESkill.Skills.KillShot:
                SniperScope.instance.killShot = true;
                break;
            case GlobalStatistics.JESkill.Skills.CrippleShot:
                SniperScope.instance.crippleOnHit = true;
                break;
            case GlobalStatistics.JESkill.Skills.WoundingShot:
                // Flesh-only damage over time from bullets, damage amount over damageTime seconds,
                // built once and cached.
                if (damageOverTimeSkill == null)
                {
                    JEMaterialManager.MaterialType[] affectedMaterials = new JEMaterialManager.MaterialType[1];
                    affectedMaterials[0] = JEMaterialManager.MaterialType.Flesh;
                    damageOverTimeSkill = new JEDamageOverTime(Globals.AffectingAction.Bullet, affectedMaterials, damageTime/*Time in sec*/, damage, 1);
                 
                }
                SniperScope.instance.damageOverTime = damageOverTimeSkill;                
                break;
            case GlobalStatistics.JESkill.Skills.Scattershot:
                SniperScope.instance.splitBullet = 4;
                break;
        }
        
    }

    public void DeactivateFire()
    {
        switch (skill)
        {
            case GlobalStatistics.JESkill.Skills.DoubleShot:
                SniperScope.instance.repeatFireTimes = 1;
                break;
            case GlobalStatistics.JESkill.Skills.KillShot:
                SniperScope.instance.killShot = false;
                break;
            case GlobalStatistics.JESkill.Skills.CriticalHit:
                SniperScope.instance.nextHitCritical = false;                
                break;
            case GlobalStatistics.JESkill.Skills.CrippleShot:
                SniperScope.instance.crippleOnHit = false;
                break;
            case GlobalStatistics.JESkill.Skills.WoundingShot:
                SniperScope.instance.damageOverTime = null;
                break;
            case GlobalStatistics.JESkill.Skills.Scattershot:
                SniperScope.instance.splitBullet = 0;
                break;
        }
    }

    private void CriticalHit()
    {
        
    }

    /// <summary>
    /// Runs once, before the first shot after a use ends, so the modifiers stay on until that shot
    /// and then are cleared.
    /// </summary>
    void PreFireBullet()
    {
        DeactivateFire();
        SniperScope.instance.OnPreFireWeapon -= this.PreFireBullet;
    }

    void BulletFired()
    {
        // The shot that reaches MaxBullets arms PreFireBullet and plays DeActivate. With
        // MaxBullets 2, the second shot does this, and SkillUpdates then ends the use.
        if (firedBullets < MaxBullets)
        {
            firedBullets++;
            if (firedBullets >= MaxBullets)
            {
                SniperScope.instance.OnPreFireWeapon -= this.PreFireBullet;
                SniperScope.instance.OnPreFireWeapon += this.PreFireBullet;
                OnTriggerExtensions.Trigger(DeActivate);
            }
        }
    }

    private void SkillUpdates()
    {
        switch (skill)
        {
            case GlobalStatistics.JESkill.Skills.AutoAim1:
            case GlobalStatistics.JESkill.Skills.Focus:
            case GlobalStatistics.JESkill.Skills.InfiniteAmmo:
            case GlobalStatistics.JESkill.Skills.GoldDigger:
            case GlobalStatistics.JESkill.Skills.AutoAim2:
            case GlobalStatistics.JESkill.Skills.GrenadeRain:
            case GlobalStatistics.JESkill.Skills.LuckyShot:
            case GlobalStatistics.JESkill.Skills.GangsterFrenzy:
                // Expiry: activeTime is in scaled seconds, so it ends after duration of game time.
                if (skillActive && activeTime >= duration)
                {
                    DurationChanged(false);
                }
                // Recharge finished: wasActive clears, which allows the next activation.
                if (wasActive && !skillActive && activeTime <= 0)
                {
                    wasActive = false;
                    OnTriggerExtensions.Trigger(GlowWhenReady);
                }
                if (skillActive)
                {
                    UpdateDurationSkills();
                }

                // Fraction used, e.g. 4 of 10 seconds shows 0.4, falling back to 0 as it
                // recharges.
                durationSlider.sliderValue = (activeTime/duration);
                break;

            case GlobalStatistics.JESkill.Skills.DoubleShot:
            case GlobalStatistics.JESkill.Skills.CrippleShot:
            case GlobalStatistics.JESkill.Skills.WoundingShot:
            case GlobalStatistics.JESkill.Skills.Scattershot:
            case GlobalStatistics.JESkill.Skills.CriticalHit:
            case GlobalStatistics.JESkill.Skills.KillShot:
                // All shots spent: the cooldown restarts from 0 and ScopeChange(false) unhooks the
                // fire handlers.
                if (firedBullets >= MaxBullets && skillActive)
                {
                    cDuration = 0;
                    cBulletDuration = 0.0f;
                    ScopeChange(false);
                    if (disableNumberWhenRefreshing)
                        OnTriggerExtensions.Trigger(HideValue);
                }
                else if (wasActive && !skillActive && cDuration >= duration)
                {
                    // Cooldown full: the skill glows ready and the shot count resets.
                    wasActive = false;
                    OnTriggerExtensions.Trigger(GlowWhenReady);                    
                    firedBullets = 0;
                    if (disableNumberWhenRefreshing)
                        OnTriggerExtensions.Trigger(ShowValue);
                }
                // Shows the cooldown still left: 1 just after the last shot, 0 when ready.
                durationSlider.sliderValue = 1-cDuration/duration;
                // Remaining shots, e.g. MaxBullets 4 with 1 fired shows 3.
                valueLabel.text = (MaxBullets - firedBullets).ToString();
                break;
        }
    }
    
    void Update()
    {
        // While paused, every timer and state check freezes.
        if (JEEnginePause.SystemPaused)
            return;
        // Keyboard play only: slot 0 triggers on key 1, slot 1 on key 2.
        if (!SniperScope.instance.useTouch)
            buttonClicked.clickTrigger = KeyCode.Alpha1 + localKey;
        // Runs before the timers advance, so it acts on last frame's values.
        SkillUpdates();                
            
        if (skillActive)
        {
            // Time.deltaTime is scaled, so Focus at timeScale 0.5 with duration 10 lasts about 20
            // real seconds.
            activeTime += Time.deltaTime;
        }
        else
        {
            // Drains at duration/cooldownDuration per second: duration 10, cooldownDuration 20 and
            // RecoverModifier 1 drain 0.5 per second, so 10 used seconds take 20 seconds to
            // recover.
            activeTime -= Time.deltaTime*(duration/cooldownDuration)*RecoverModifier;
            activeTime = Mathf.Max(activeTime, 0);
        }

        cBulletDuration += Time.deltaTime;
        if (!skillActive)
        {   
            // Refills only while inactive and stops at duration, which SkillUpdates treats as
            // ready.
            cDuration += Time.deltaTime * RecoverModifier;
            cDuration = Mathf.Min(cDuration, duration);            
        }
    }
}
