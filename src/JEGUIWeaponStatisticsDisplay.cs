/*
 * Fills a weapon stat panel with bars scaled against the largest value across all weapons in
 * GlobalStatistics.guiBinderWeapons, so the top weapon in each stat shows a full bar. Start runs
 * it once, and it is public so it can be run again.
 */
using UnityEngine;

public class JEGUIWeaponStatisticsDisplay : MonoBehaviour
{
	public GlobalStatistics.JEWeapon.Weapons weaponType;
	public UISlider damage;
	public UISlider fireRate;
	public UISlider recoil;
	public UISlider spread;
	public UISlider reloadTime;
	public UILabel bullets;
	public UILabel zoomlevels;

	public void RunStatistics()
	{
		// Floors of 1, and 0.01 for recoil and spread, keep each bar divisor positive, so a weapon
		// below a floor shows a partial bar even when it is the largest.
		var maxDamage = 1f;
		var maxFirePauseTime = 1f;
		var maxRecoilModifier = 0.01f;
		var maxSpreadModifier = 0.01f;
		var maxReloadTime = 1f;
		foreach (var guiWeapon in GlobalStatistics.guiBinderWeapons.Values)
		{
			maxDamage = Mathf.Max(guiWeapon.weapon.CalculatedDamage, maxDamage);
			maxFirePauseTime = Mathf.Max(guiWeapon.weapon.firePauseTime, maxFirePauseTime);
			maxRecoilModifier = Mathf.Max(guiWeapon.recoilModifier, maxRecoilModifier);
			// Spread is the curve's value at its last key divided by that key's time, plus the
			// base spreadAmount; the same formula is applied to this panel's weapon below.
			maxSpreadModifier = Mathf.Max(guiWeapon.spreadOnCharge.Evaluate(guiWeapon.spreadOnCharge.LastKeyFrameTime())/guiWeapon.spreadOnCharge.LastKeyFrameTime()+guiWeapon.weapon.spreadAmount , maxSpreadModifier);
			maxReloadTime = Mathf.Max(guiWeapon.weapon.MaxReloadTime(), maxReloadTime);
		};
		SniperWeapon gWeapon;
		// If this panel's weapon isn't registered, the widgets keep their previous values.
		if (GlobalStatistics.guiBinderWeapons.TryGetValue(weaponType, out gWeapon))
		{
			damage.value = gWeapon.weapon.CalculatedDamage / maxDamage;
			// Inverted so that shorter pauses give longer bars; for example, a pause of 0.25
			// against a maximum of 1 gives 0.75.
			fireRate.value = 1 - (gWeapon.weapon.firePauseTime / maxFirePauseTime);
			recoil.value = gWeapon.recoilModifier / maxRecoilModifier;
			bullets.text = gWeapon.weapon.maxBulletsInMag.ToString();
			zoomlevels.text = gWeapon.zoomLevels.ToString();
			spread.value = (gWeapon.spreadOnCharge.Evaluate(gWeapon.spreadOnCharge.LastKeyFrameTime())/gWeapon.spreadOnCharge.LastKeyFrameTime()+ gWeapon.weapon.spreadAmount)  / maxSpreadModifier;
			reloadTime.value = gWeapon.weapon.MaxReloadTime() / maxReloadTime;
		}
	}
	// Use this for initialization
	void Start()
	{
		RunStatistics();
	}
}
