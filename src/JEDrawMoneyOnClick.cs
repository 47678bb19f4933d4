/*
 * Charges a fixed coin cost from GlobalStatistics.AllaMynt on each full click of buyButton. Fires
 * success when the coins cover it and failed otherwise; buyButton must be set before Start.
 */
using UnityEngine;

public class JEDrawMoneyOnClick : MonoBehaviour
{
    public ButtonClicked buyButton = null;
    public OnTriggerInteraction success = null;
    public OnTriggerInteraction failed = null;
    public int cost = 100;
    void Start()
    {
        buyButton.OnFullButtonClick += NotificationStatus;
    }

    void NotificationStatus(ButtonClicked sender, bool Clicked)
    {
        if (GlobalStatistics.AllaMynt >= cost)
        {
            GlobalStatistics.AllaMynt -= cost;
            OnTriggerExtensions.Trigger(success);
        }
        else
        {
            OnTriggerExtensions.Trigger(failed);
        }
    }
}
