/*
 * Sends a named trigger to the JESystemTriggerReceiver registry, either each time the linked
 * button is clicked or, with no button, once when the component is enabled.
 */
using UnityEngine;

public class JESystemTrigger : MonoBehaviour
{
	public enum Triggers
	{
		HideAllMenues,
		ShowAllMenues,
        Show_Money_Shop,
        Show_Shop_Info,
		BuyCoinI_Button,
		BuyCoinII_Button,
		BuyCoinIII_Button,
        OutOfStockBuyCoinI,
        OutOfStockBuyCoinII,
        OutOfStockBuyCoinIII,
		Not_Enough_Money_Info,
        Show_Weapon_Info,
		Buy_Weapon_Button,
		Premium_Unlocked,
		Premium_Info,
		Weapon_Unlocked,
		Unlock_All_Levels_Info,        
		HideFirstScreen,
		ShowFirstScreen,
		HideLevels,
		ShowLevels,
		ShowCoinAndStarsShop,
		ShowItemsShop,
		ShowWeaponMain,
		ShowWeaponSidearm,
		ShowWeaponMelee,
        OpenWeaponShop,
	}
	
	public Triggers trigger;

    public ButtonClicked triggerOnClick;

    public bool persistant;

	void Awake()
	{
        if (triggerOnClick != null)
		{
            // Subscribes in Awake, so the click path still works after OnEnable has switched the
            // component off.
            triggerOnClick.OnFullButtonClick += new ButtonClicked.NotificationStatus(NotificationStatus);
		}
	}
    void NotificationStatus(ButtonClicked sender, bool Clicked)
    {
        JESystemTriggerReceiver.Trigger(trigger, persistant);
    }	

	void OnEnable()
	{
        if (triggerOnClick == null)
        {
            // Without a button, enabling is the signal; the component then disables itself, so it
            // fires again only after being re-enabled.
            JESystemTriggerReceiver.Trigger(trigger, persistant);
        }
		
		this.enabled = false;
	}
}
