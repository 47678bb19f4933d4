/*
 * Sells a batch of usable items for coins when its button is clicked. A purchase deducts the offer
 * price from GlobalStatistics.AllaMynt, can raise the base cost, adds to the persisted item total,
 * saves and fires success. Otherwise it shows the shortfall and fires failed. Update fires
 * notEnoughMoney or enoughMoney when affordability flips and keeps the cost label current.
 */
using UnityEngine;
using Assets.Scripts.Sniper;
using Assets.Scripts.System.Security;

public class JEBuyItem : MonoBehaviour
{
    public OnTriggerInteraction success = null;
    public OnTriggerInteraction failed = null;
    public OnTriggerInteraction notEnoughMoney = null;
    public OnTriggerInteraction enoughMoney = null;

    public UILabel missingAmount = null;
    public UILabel costLabel = null;

    public JEOfferManager.CoinOffer[] offers;

    public int cost;
    public GlobalStatistics.JEItem.UsableItems itemType = GlobalStatistics.JEItem.UsableItems.None;
    public int nbrItems;

    public int increasingCostPerItemBought = 0;
    public int maxNbrToBuy;
    public ButtonClicked buyButton = null;
    /// <summary>
    /// Offers are applied to the base cost on every read.
    /// </summary>
    public int GetActivePrice { get { return JEOfferManager.GetNewPriceRounded(offers, cost); } }
   
    bool hasBeenDeactived = false;
    int lastCost = -1;

    public string uniqueBuyIdentifier = string.Empty;

    void Start()
    {
        if (itemType == GlobalStatistics.JEItem.UsableItems.None)
        {
            throw new UnityException("Do not set item buying to None at " + gameObject.name);
        }

        if (buyButton != null)
            buyButton.OnFullButtonClick += NotificationStatus;

        // Purchases are counted under a key that includes uniqueBuyIdentifier. Cost 100, increment
        // 20 and 3 earlier purchases give 160, and items sharing the identifier share the count.
        if (increasingCostPerItemBought > 0)
        {
            // Let's add more values to the cost.
            int nbrBought = JEDataAccess.GetInt("JEBuyItem" + uniqueBuyIdentifier, 0);
            cost += nbrBought * increasingCostPerItemBought;
        }

        if (costLabel != null)
        {
            lastCost = GetActivePrice;
            costLabel.text = GetActivePrice.ToString();
        }
    }

    void NotificationStatus(ButtonClicked sender, bool Clicked)
    {
        if (GlobalStatistics.AllaMynt >= GetActivePrice)
        {
            GlobalStatistics.AllaMynt -= GetActivePrice;
            if (increasingCostPerItemBought > 0)
            {
                // Let's add more values to the cost.
                int nbrBought = JEDataAccess.GetInt("JEBuyItem" + uniqueBuyIdentifier, 0);
                nbrBought++;
                JEDataAccess.SetInt("JEBuyItem" + uniqueBuyIdentifier, nbrBought);
                
                cost += increasingCostPerItemBought;
                if (costLabel != null)
                {
                    costLabel.text = GetActivePrice.ToString();
                }
            }

            int currentItems = JEDataAccess.GetInt("totItems" + itemType.ToString(), 0);
            currentItems += nbrItems;
            // Save persists this total together with the purchase count.
            JEDataAccess.SetInt("totItems" + itemType.ToString(), currentItems);
            JEDataAccess.Save();
            OnTriggerExtensions.Trigger(success);
        }
        else
        {
            if (missingAmount != null)
            {
                // Coins minus price is negative: 30 coins against a price of 50 shows -20.
                missingAmount.text = (GlobalStatistics.AllaMynt - GetActivePrice).ToString();
            }
            OnTriggerExtensions.Trigger(failed);
        }
    }

    void Update()
    {
        // hasBeenDeactived starts false, so enoughMoney only fires after an earlier
        // notEnoughMoney.
        if (!hasBeenDeactived && GlobalStatistics.AllaMynt < GetActivePrice)
        {
            hasBeenDeactived = true;
            OnTriggerExtensions.Trigger(notEnoughMoney);
        }
        else if (hasBeenDeactived && GlobalStatistics.AllaMynt >= GetActivePrice)
        {
            hasBeenDeactived = false;
            OnTriggerExtensions.Trigger(enoughMoney);
        }

        if (costLabel != null && lastCost != GetActivePrice)
        {
            costLabel.text = GetActivePrice.ToString();
            lastCost = GetActivePrice;
        }
    }
}
