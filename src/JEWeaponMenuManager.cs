/*
 * Manages the weapon shop menu: each front menu lists a weapon's levels in order, and ownership of
 * each level is a persisted flag keyed "weaponBought" plus the enum name, read and written through
 * JEDataAccess. SetFrontMenuInfo redraws every front menu from those flags. UpgradeClicked stores
 * the next unowned level and its price in buyingWeapon and buyingPrice, and PurchaseAccepted later
 * charges GlobalStatistics.AllaMynt for it. InfoClicked and LVLClick fill the info panel for the
 * menu kept in _from, so one of those two calls must come first. The static serializers copy the
 * flags and the three slot assignments to and from a byte buffer.
 */
using UnityEngine;
using System.Collections.Generic;
using JEWeapon = GlobalStatistics.JEWeapon;
using Weapons = GlobalStatistics.JEWeapon.Weapons;
using Assets.Scripts.System.Security;
using System;
using System.Linq;

public class JEWeaponMenuManager : MonoBehaviour 
{
	[Serializable]
	public class WeaponCost
	{
		public GlobalStatistics.JEWeapon.Weapons weapon;
		public int cost;
		public JEOfferManager.CoinOffer[] offers;

		public string title;

		public string extraInfo = string.Empty;
		
		/// <summary>
		/// Price after the base cost and the offers array are passed to
		/// JEOfferManager.GetNewPriceRounded.
		/// </summary>
		public int GetActiveCost
		{
			get
			{
				return JEOfferManager.GetNewPriceRounded(offers, cost);
			}
		}

		/// <summary>
		/// Gets or sets whenever this weapon has been prucheased or not
		/// </summary>
		/// <value>The is bought.</value>
		public bool isWeaponBought
		{
			get{ return JEDataAccess.GetBool("weaponBought"+weapon.ToString(), false); }
			set{ JEDataAccess.SetBool("weaponBought"+weapon.ToString(), value); }
		}
	}

	public enum WeaponGroupTypes
	{
		Rifles,
		Handguns,
		Melee,
	}

	[Serializable]
	public class WeaponDisplay
	{
		public GameObject simpleActivateDeactivate;

		public OnTriggerInteraction onEnable;
		public OnTriggerInteraction onDisable;

		public int activeWeapon;
		public List<BuyWeapon> weaponAndUpgrades;

		/// <summary>
		/// Walks the list with its own counter and enables only the entry at activeWeapon; no entry
		/// is enabled if the index is out of range. onBought fires as well when that entry's weapon
		/// is owned.
		/// </summary>
		public void EnableCurrentWeapon()
		{
			int i = 0;
			foreach (var item in weaponAndUpgrades) 
			{
				if(i == activeWeapon)
				{
					item.onEnable.Trigger();
					item.simpleActivateDeactivate.SetActive(true);
					if(item.isWeaponBought)
						item.onBought.Trigger();
				}
				i++;
			}
		}

		/// <summary>
		/// Hides every entry first, then steps up and clamps to the last index, so repeated presses
		/// stay on the top entry.
		/// </summary>
		public void SwapWeaponUp()
		{
			DisableAllWeapons();
			activeWeapon++;
			if(activeWeapon >= weaponAndUpgrades.Count)
				activeWeapon = weaponAndUpgrades.Count-1;
			EnableCurrentWeapon();
		}

		/// <summary>
		/// Clamps at 0, so stepping down from the first entry re-shows that entry.
		/// </summary>
		public void SwapWeaponDown()
		{
			DisableAllWeapons();
			activeWeapon--;
			if(activeWeapon < 0)
				activeWeapon = 0;
			EnableCurrentWeapon();
		}

		public void DisableAllWeapons()
		{
			foreach (var item in weaponAndUpgrades) 
			{
				item.simpleActivateDeactivate.SetActive(false);
				item.onDisable.Trigger();
			}
		}
	}

	[Serializable]
	public class BuyWeapon
	{
		public GlobalStatistics.JEWeapon weapon;

		public GameObject simpleActivateDeactivate;

		public OnTriggerInteraction onEnable;
		public OnTriggerInteraction onDisable;
		public OnTriggerInteraction onBought;

		public string DisplayName;
		public int price;

		public bool isWeaponBought
		{
			get{ return JEDataAccess.GetBool("weaponBought"+weapon.ToString(), false); }
			set{ JEDataAccess.SetBool("weaponBought"+weapon.ToString(), value); }
		}
	}

	public bool debugResetAllPurchasesOnStartUp = false;
	public bool debugRequireZeroMoneyForPurchases = false;

	public static JEWeaponMenuManager manager;
	
	public ButtonClicked sureMenuOk;
	public OnTriggerInteraction sureMenuTrigger;
	public OnTriggerInteraction notEnoughMoney;

	public UILabel sureMenuTitle;
	public UILabel sureMenuLevel;
	public UILabel sureMenuCost;
	public UILabel sureMenuDescription;
	[Multiline]public string sureMenuBuyText = "Are you sure you want to buy this weapon?";
	[Multiline]public string sureMenuUpgradeText = "Are you sure you want to upgrade this weapon?";

	public ButtonClicked	lvl1;
	public GameObject		enableOnActiveLvl1;

	public ButtonClicked	lvl2;
	public GameObject		enableOnActiveLvl2;

	public ButtonClicked	lvl3;
	public GameObject		enableOnActiveLvl3;

	private ButtonClicked[] lvls = new ButtonClicked[3];
	
	public UILabel infoTitle;
	public UILabel infoLevel;
	public UILabel extraInfo;

	public ButtonClicked infoDone;
	
	public ButtonClicked[] groupChange;

	JEWeaponSubMenu currentWeaponGroup;
	WeaponDisplay currentWeapon;
	

	public List<JEWeaponFrontMenu> frontMenues = new List<JEWeaponFrontMenu>();

	public List<WeaponCost> weaponCosts = new List<WeaponCost>();

	JEGUIWeaponStatisticsDisplay statisticsDisplay;
	
	Weapons buyingWeapon;
	int buyingPrice;

	JEWeaponFrontMenu _from;
	
	void Awake()
	{
		manager = this;
	}

	/// <summary>
	/// Writes an int holding the count of enum names, then one bool per name in enum order, then
	/// the weapon ids of slots 0 to 2 as ints. Returns the position after the last value written.
	/// </summary>
	public static int SerializeWeaponsBought(byte[] data, int startPos)
	{
		var weapons = Enum.GetNames(typeof(JEWeapon.Weapons));
		startPos = JEDataSerialization.Serialize(data,startPos, weapons.Length);

		foreach(var item in weapons)
		{
			startPos = JEDataSerialization.Serialize(data,startPos, JEDataAccess.GetBool("weaponBought"+item, false));
		}

		for (int i = 0; i < 3; i++) 
		{
			var weapon = JEHUDWeaponSlot.ReadWeaponOnSlotFromDisc(i);
			startPos = JEDataSerialization.Serialize(data,startPos, (int)weapon);
		}

		return startPos;
	}

	/// <summary>
	/// Bools are matched to names by position, and only while index is below the stored count. If
	/// the stored count is 5 and the enum now has 7 names, the last 2 flags keep their current
	/// values.
	/// </summary>
	public static int DeserializeWeaponsBought(byte[] data, int startPos)
	{
		var weapons = Enum.GetNames(typeof(JEWeapon.Weapons));

		int count = JEDataSerialization.DeserializeInt(data,ref startPos);

		int index = 0;

		foreach(var item in weapons)
		{
			if(count > index)
				JEDataAccess.SetBool("weaponBought"+item, JEDataSerialization.DeserializeBool(data,ref startPos));
			index++;
		}

		index = 0;
		
		for (int i = 0; i < 3; i++) 
		{
			// Starts at None, so a slot the reader leaves untouched is cleared.
			int readWeapon = (int)Weapons.None;
			JEDataSerialization.DeserializeTo(data,ref startPos, ref readWeapon);
			JEGUISelectWeaponSlot.AssignWeaponOnSlot((Weapons)readWeapon, index);
			index++;
		}

		// manager is null before any instance's Awake, so the menu is only refreshed once one
		// exists.
		if(manager != null)
			manager.SetFrontMenuInfo();

		return startPos;
	}

	public static void BuyAllWeapons()
	{
		var weapons = Enum.GetNames(typeof(JEWeapon.Weapons));

		foreach(var item in weapons)
		{
			JEDataAccess.SetBool("weaponBought"+item, true);
		}
		
		if(manager != null)
			manager.SetFrontMenuInfo();
	}

	// Use this for initialization
	void Start () 
	{
		// The debug reset clears all three slots and every ownership flag before the two default
		// weapons below are granted.
		if(debugResetAllPurchasesOnStartUp)
		{
			var weapons = Enum.GetNames(typeof(JEWeapon.Weapons));
			
			JEGUISelectWeaponSlot.AssignWeaponOnSlot(JEWeapon.Weapons.None, 0);
			JEGUISelectWeaponSlot.AssignWeaponOnSlot(JEWeapon.Weapons.None, 1);
			JEGUISelectWeaponSlot.AssignWeaponOnSlot(JEWeapon.Weapons.None, 2);
			
			foreach(var item in weapons)
			{
				JEDataAccess.SetBool("weaponBought"+item, false);
			}
		}

		// Runs on every start, so these two weapons are always owned, even right after the debug
		// reset.
		WeaponPurchased(JEWeapon.Weapons.HuntingRifle_LVL1);
		WeaponPurchased(JEWeapon.Weapons.OldGun);

		statisticsDisplay = GetComponent<JEGUIWeaponStatisticsDisplay> ();
		
		sureMenuOk.OnFullButtonClick += PurchaseAccepted;
		infoDone.OnFullButtonClick += InfoDone;

		// Plain assignment replaces any handlers already on the level buttons, while the other
		// buttons get handlers added with +=.
		lvl1.OnFullButtonClick = LVLClick;
		lvl2.OnFullButtonClick = LVLClick;
		lvl3.OnFullButtonClick = LVLClick;
		lvls [0] = lvl1;
		lvls [1] = lvl2;
		lvls [2] = lvl3;

		SetFrontMenuInfo();

		foreach(var item in groupChange)
		{
			item.OnFullButtonClick+=GroupChange;
		}
	}

	public void GroupChange(ButtonClicked sender, bool Clicked)
	{
	}

	/// <summary>
	/// Returns the title of the first matching cost entry, or an empty string when the weapon has
	/// no entry.
	/// </summary>
	public string WeaponName(GlobalStatistics.JEWeapon.Weapons weaponToCheck)
	{
		foreach (var item in weaponCosts) 
		{
			if(item.weapon == weaponToCheck)
				return item.title;
		}

		return string.Empty;
	}

	public string ExtraInfo(GlobalStatistics.JEWeapon.Weapons weaponToCheck)
	{
		foreach (var item in weaponCosts) 
		{
			if(item.weapon == weaponToCheck)
				return item.extraInfo;
		}
		
		return string.Empty;
	}

	public static void WeaponPurchased(JEWeapon.Weapons weaponToCheck)
	{
		JEDataAccess.SetBool("weaponBought"+weaponToCheck.ToString(), true);
	}

	public static bool WeaponBought(JEWeapon.Weapons weaponToCheck)
	{
		return JEDataAccess.GetBool("weaponBought"+weaponToCheck.ToString(), false);
	}

	/// <summary>
	/// A weapon with no cost entry is priced 0, so PurchaseAccepted never refuses it.
	/// </summary>
	public int WeaponValue(JEWeapon.Weapons weaponToCheck)
	{
		foreach (var item in weaponCosts)
		{
			if(item.weapon == weaponToCheck)
				return item.GetActiveCost;
		}
		
		return 0;
	}

	/// <summary>
	/// Refreshes all menus, then passes (null, true) to AssignNotificationStatus on each front menu
	/// whose list contains the weapon.
	/// </summary>
	public void EquipWeapon(Weapons weapon)
	{
		SetFrontMenuInfo();

		foreach (var frontMenu in frontMenues) 
		{
			for (int j = 0; j < frontMenu.weapons.Count; j++) 
			{
				if(frontMenu.weapons[j] == weapon)
					frontMenu.autoAssignment.AssignNotificationStatus(null, true);
			}
		}
	}

	/// <summary>
	/// For each front menu, finds the first unowned level j. If j is 0, the assign button is hidden
	/// and the menu shows "Buy" and the lock. Otherwise it shows "Upgrade" and labels the highest
	/// owned level.
	/// </summary>
	public void SetFrontMenuInfo()
	{

		foreach (var frontMenu in frontMenues) 
		{
			bool doContinue = false;

			for (int j = 0; j < frontMenu.weapons.Count; j++) 
			{
				frontMenu.UpdateAssignedWeapon();

				if(WeaponBought(frontMenu.weapons[j]) == false)
				{
					bool firstWeapon = j == 0;
					frontMenu.costLabel.text = WeaponValue(frontMenu.weapons[j]).ToString();
					if(firstWeapon)
					{
						frontMenu.autoAssignment.assignButton.gameObject.transform.parent.gameObject.SetActive(false);
						frontMenu.upgradeLabel.text = "Buy";
						frontMenu.locked.SetActive(true);
						frontMenu.levelLabel.text = string.Empty;
					}
					else
					{
						frontMenu.upgradeLabel.text = "Upgrade";
						frontMenu.autoAssignment.assignButton.gameObject.transform.parent.gameObject.SetActive(true);
						frontMenu.locked.SetActive(false);
						// Steps back to the owned level. For levels [A,B,C] with only A owned, j
						// goes from 1 to 0, so the label reads "LVL1" and the preview shows level
						// 0, while the cost label keeps B's price.
						j--;
						frontMenu.levelLabel.text = LevelShortName(j);
					}

					frontMenu.ShowPreviewLevel(j);
					doContinue = true;
					break;
				}
			}

			// All levels are owned: the buy controls are hidden and the top level is shown, e.g.
			// "LVL3" for three entries.
			if(doContinue == false)
			{
				frontMenu.autoAssignment.assignButton.gameObject.transform.parent.gameObject.SetActive(true);
				frontMenu.upgradeButton.gameObject.SetActive(false);
				frontMenu.upgradeLabel.gameObject.SetActive(false);
				frontMenu.costLabel.gameObject.transform.parent.gameObject.SetActive(false);
				frontMenu.locked.SetActive(false);
				frontMenu.levelLabel.text = LevelShortName(frontMenu.weapons.Count-1);
				frontMenu.ShowPreviewLevel(frontMenu.weapons.Count-1);
			}
		}
	}
	
	/// <summary>
	/// Uses buyingWeapon and buyingPrice from the last UpgradeClicked. If coins are short, the menu
	/// is refreshed, notEnoughMoney fires and nothing is charged. The debug flag skips both the
	/// check and the deduction.
	/// </summary>
	public void PurchaseAccepted(ButtonClicked sender, bool Clicked)
	{
		if(debugRequireZeroMoneyForPurchases == false)
		{
			if(GlobalStatistics.AllaMynt < buyingPrice)
			{
				SetFrontMenuInfo();
				notEnoughMoney.Trigger();
				return;
			}
			GlobalStatistics.AllaMynt-=buyingPrice;
		}
		WeaponPurchased(buyingWeapon);
		EquipWeapon(buyingWeapon);
		SetFrontMenuInfo();
	}

	/// <summary>
	/// Passing null keeps the current statistics weapon but shows level 1, then calls
	/// ShowInfoLevel(-1) on the same menu.
	/// </summary>
	public void InfoDone(ButtonClicked sender, bool Clicked)
	{
		LVLClick(null, true);
		_from.ShowInfoLevel(-1);
	}

	/// <summary>
	/// Picks the first unowned level: j 0 means buying, any later j means upgrading. When every
	/// level is owned, nothing is set and the confirm menu does not open.
	/// </summary>
	public void UpgradeClicked(JEWeaponFrontMenu from)
	{
		_from = from;

		for (int j = 0; j < from.weapons.Count; j++) 
		{
			if(WeaponBought(from.weapons[j]) == false)
			{
				if(j == 0)
					sureMenuDescription.text = sureMenuBuyText;
				else
					sureMenuDescription.text = sureMenuUpgradeText;

				buyingWeapon = from.weapons[j];
				buyingPrice = WeaponValue(from.weapons[j]);
				sureMenuCost.text = buyingPrice.ToString();
				infoLevel.text = sureMenuLevel.text = "Level "+(1+j).ToString();
				sureMenuTitle.text = WeaponName(from.weapons[j]);
				this.extraInfo.text = ExtraInfo(from.weapons[j]);
				sureMenuTrigger.Trigger();
				break;
			}
			
		}
	}

	/// <summary>
	/// Scans from the top level down for the highest owned one, falling back to level 0. Since lvls
	/// has three entries, a menu must list at most three weapons.
	/// </summary>
	public void InfoClicked(JEWeaponFrontMenu from)
	{
		_from = from;

		for (int j = from.weapons.Count-1; j >= 0; j--) 
		{
			if(WeaponBought(from.weapons[j]) ||j == 0)
			{
				statisticsDisplay.weaponType = from.weapons[j];
				LVLClick(lvls[j], true);
				break;
			}
			
		}
	}

	/// <summary>
	/// Level buttons appear only when the menu has more than one weapon, and only as many as it
	/// lists. The sender selects index 0, 1 or 2, and any non-null sender other than lvl2 or lvl3
	/// counts as level 0. _from must already be set.
	/// </summary>
	public void LVLClick(ButtonClicked sender, bool Clicked)
	{
		int lvl = 0;
		for (int i = 0; i < 3; i++) 
		{
			lvls[i].gameObject.SetActive((_from.weapons.Count != 1 && i < _from.weapons.Count));
		}
		enableOnActiveLvl1.SetActive(false);
		enableOnActiveLvl2.SetActive(false);
		enableOnActiveLvl3.SetActive(false);

		if(sender == lvl2)
		{
			statisticsDisplay.weaponType = _from.weapons[1];
			lvl = 1;
			enableOnActiveLvl2.SetActive(true);
		}
		else if(sender == lvl3)
		{
			statisticsDisplay.weaponType = _from.weapons[2];
			lvl = 2;
			enableOnActiveLvl3.SetActive(true);
		}
		else if(sender != null)
		{
			statisticsDisplay.weaponType = _from.weapons[0];
			lvl = 0;
			enableOnActiveLvl1.SetActive(true);
		}
		
		infoLevel.text = "Level "+(1+lvl).ToString();
		infoTitle.text = WeaponName(statisticsDisplay.weaponType);
		this.extraInfo.text = ExtraInfo(statisticsDisplay.weaponType);
		_from.ShowInfoLevel(lvl);

		statisticsDisplay.RunStatistics ();
	}

	/// <summary>
	/// Turns a zero-based level into a one-based label, e.g. 2 gives "LVL3".
	/// </summary>
	public string LevelShortName(int lvl)
	{
		return "LVL"+(1+lvl).ToString();
	}


}
