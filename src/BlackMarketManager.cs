/*
 * Opens the daily black market and buys its offers. Opening queues a transaction that records the
 * daily open count and a second one that fetches offers; the offers callback opens the popup and
 * clears a reentry flag. Offers are kept in a dictionary keyed by their list index as a string,
 * filled by UpdateIndexToOfferElementDict, which BuyItem relies on. Purchases are recorded per UTC
 * server day and per refresh count, and refreshes are paid in premium currency at a cost that
 * rises with today's refresh count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BlackMarketManager
{
    /// <summary>
    /// True from the moment ShowBlackMarketPopup queues its transactions until
    /// OnGetBlackMarketOffers runs.
    /// </summary>
    private bool loadingPopup;
    
    // Maintain a mapping from item index to OfferElement (Offer + bool isBought)
    private Dictionary<string, OfferElement> indexToOfferElement;
    
    public BlackMarketManager()
    {
    }

    private BlackMarketCollectionComponent GetBlackMarketComponent(string collectionEtID)
    {
        // Throws if no template has the given name, because GetComponent is called on the lookup
        // result.
        return ServiceLocator.EntityTemplates.getEntityTemplateByName(collectionEtID).GetComponent<BlackMarketCollectionComponent>();
    }

    public void ShowBlackMarketPopup()
    {
        // Guards against opening twice while the offers are loading. The flag is cleared by the
        // offers callback; a failed request is retried, and a last failure restarts the game.
        if (loadingPopup)
        {
            return;
        }

        loadingPopup = true;

        OpenBlackMarketTransaction openTxn = new OpenBlackMarketTransaction();
        // Only the open count is recorded in this callback; the popup itself is opened by the
        // offers callback.
        openTxn.SuccessCallback = (BaseTransaction transaction) =>
        {
            OpenBlackMarketTransaction openBlackMarketTransaction = transaction as OpenBlackMarketTransaction;
            GameState.Player.SetDailyCounterValue("BlackMarketOpen", openBlackMarketTransaction.dailyOpenCount);
            ServiceLocator.Stats.Count("BlackMarket", "Open", openBlackMarketTransaction.dailyOpenCount.ToString());  //No real need to expand counter to multiple names at the moment
        };
        openTxn.queue();
        
        GetBlackMarketOffersTransaction getOffersTxn = new GetBlackMarketOffersTransaction();
        getOffersTxn.SuccessCallback = OnGetBlackMarketOffers;
        getOffersTxn.queue();
    }

    private void OnGetBlackMarketOffers(BaseTransaction txn)
    {
        loadingPopup = false;

        // Opens the popup only after the offers have arrived, so the popup is always initialized
        // with the fetched list.
        BlackMarketPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<BlackMarketPopup>("BlackMarketPopup", true, true);
        GetBlackMarketOffersTransaction getBlackMarketTransaction = txn as GetBlackMarketOffersTransaction;
        popup.Init(getBlackMarketTransaction.offers);
    }
    
    public Dictionary<string, OfferElement> IndexToOfferElementDict
    {
        // Returns the live instance, so anyone holding it sees the later Clear and refill.
        get { return this.indexToOfferElement; }
    }
    
    public void UpdateIndexToOfferElementDict(List<RollReward> offers)
    {
        if (offers == null)
        {
            GameLog.debug("BlackMarketManager: Offers cannot be null!");
            // A null list leaves the previous mapping unchanged.
            return;
        }
        
        if (indexToOfferElement != null)
        {
            // Reuses the existing dictionary instead of replacing it, which keeps references from
            // IndexToOfferElementDict valid.
            indexToOfferElement.Clear();
        } 
        else 
        {
            indexToOfferElement = new Dictionary<string, OfferElement>();
        }
        
        for (int index = 0; index < offers.Count; index++)
        {
            // Null offers are skipped but their index is still used up, so keys can have gaps. For
            // example, [a, null, c] gives the keys "0" and "2".
            if (offers[index] == null)
            {
                continue;
            }
            
            OfferElement element = new OfferElement();
            element.offer = offers[index];
            element.bought = false;
            indexToOfferElement.Add(index.ToString(), element);
        }
    }
    
    /// <summary>
    /// Returns the NEXT refresh cost - take into account the number of Times The refresh has happend
    /// so we get the refresh cost for the next time the player will refresh.
    /// </summary>
    /// <returns>The current refresh cost.</returns>
    public int GetCurrentRefreshCost()
    {
		// The refresh cost table comes from the master tuning template.
		GameObject masterTuning = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_master_tuning");
        
        // This is the next refresh cost, using today's count. With costs [10, 20, 50]: 0
        // refreshes cost 10, 1 cost 20, and 2 or more cost 50. An empty cost list throws.
        double numRefreshes = GameState.Player.GetDailyCounterValue("BlackMarketRefresh", 0);
        List<int> refreshCosts = masterTuning.GetComponent<MasterTuningComponent>().BlackMarketRefreshCosts;
        double refreshCostListCount = Math.Min(numRefreshes + 1, refreshCosts.Count);
        int refreshCostIndex = Convert.ToInt32(Math.Max(0, refreshCostListCount - 1));
        
        int refreshCost = refreshCosts[refreshCostIndex];
        
        return refreshCost;
    }

    public bool ValidateRefreshAttempt()
    {
        int refreshCost = GetCurrentRefreshCost();
        
        double playerDiamonds = GameState.Player.GetResourceValue("e_resource_premium");
        if(refreshCost <= playerDiamonds){
            // The cost is deducted as soon as it is affordable. The refresh counter is not touched
            // here, so IncrementRefreshCounter must be called for the next GetCurrentRefreshCost
            // to move up the cost list. For example, with a cost of 20 and 20 diamonds, the
            // deduction leaves 0 and the method returns true.
            GameState.Player.GrantResource("e_resource_premium", -1*refreshCost, false);
			ServiceLocator.Stats.Purchase("BlackMarketRefresh", "e_resource_premium", refreshCost, 1, "BlackMarket", "Refresh" );
			UnityEngine.Debug.Log("Subtracting refreshCost: "+refreshCost);
            return true;
        }
        else
        {
            UnityEngine.Debug.Log("Player cannot afford the BlackMarket rereshCost: "+refreshCost);
            return false;
        }
    }
    
    public double IncrementRefreshCounter()
    {
        // Also changes which offer set later purchases are recorded under, since the history is
        // keyed by this daily refresh count.
        return GameState.Player.IncDailyCounterValue("BlackMarketRefresh", 1);
    }
    
    public RollReward BuyItem(string offerIndex)
    {
        // The key must already be in the dictionary; a missing key, or a dictionary not yet built,
        // throws. The bought flag is not consulted before buying.
        OfferElement element = IndexToOfferElementDict[offerIndex];
        RollReward offerReward = element.offer;
        
        // Check only tests affordability and Process spends the cost, so nothing is charged when
        // the check fails.
        if (offerReward.OfferCost.Check())
        {
            offerReward.OfferCost.Process();
            element.bought = true;
            string itemName = offerReward.Key; 
            double itemQuantity = offerReward.Quantity;
            
            GameObject purchasedItemEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(itemName);
            
            // Add item to inventory
            if (itemName == "e_resource_premium")
            {
                // Premium is granted at once, and coins or upgrade materials only show an inbox
                // flyup, matching the event manager's handling.
                GameState.Player.GrantResource(itemName, itemQuantity);
                ServiceLocator.UIManager.ShowResourceFlyup(itemName, itemQuantity);
            }
            else if (itemName == "e_resource_coin" || itemName == "e_resource_upgradematerials")
            {
                ShowFlyUpForInboxedItem(itemName, Convert.ToInt32(itemQuantity));
            }
            else if (purchasedItemEntityTemplate.GetComponent<ResourceComponent>() != null)
            {
                GameState.Player.GrantResource(itemName, itemQuantity);
                ServiceLocator.UIManager.ShowResourceFlyup(itemName, itemQuantity);
            }
            else  // is not resource - hence, is a hero
            {
				List<GameObject> heroEntityTemplates = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("hero");
				foreach (GameObject heroEtCandidate in heroEntityTemplates)
				{
					if (heroEtCandidate.GetEntityTemplateId() == itemName)
					{
						string heroName = LocalizedOfferName(itemName);
                        ShowFlyUpForInboxedItem(heroName, Convert.ToInt32(itemQuantity));
					}
				}
            }
            
			ServiceLocator.Stats.Purchase(itemName, offerReward.OfferCost.CounterName, Convert.ToInt32(offerReward.OfferCost.Value), Convert.ToInt32(itemQuantity), "BlackMarket", "BuyItem" );
            
			// Records the purchase under today's day key and refresh count. Its result is not
			// checked, so a duplicate slot is logged but the purchase still goes through.
			UpdateBlackMarketPurchaseHistory(offerIndex, itemName, Convert.ToInt32(itemQuantity), offerReward.OfferCost.CounterName, Convert.ToInt32(offerReward.OfferCost.Value));
			
            // The offer key is converted back to the integer index the server uses.
            BuyBlackMarketItemTransaction purchaseOfferTransaction = new BuyBlackMarketItemTransaction(Convert.ToInt32(offerIndex));
            purchaseOfferTransaction.queue();

            return offerReward;
        }

        return null; // Not enough funds
    } 
    
    private bool UpdateBlackMarketPurchaseHistory(string offerIndex, string offerName, int amountPurchased, string purchaseEntity, int purchaseCost)
    {
		System.DateTime nowDate = NowUTC();
		// The day key is year_month_day in UTC without zero padding, so month 3, day 5 gives
		// year_3_5.
		string purchaseHistoryCounterName = GetPurchaseHistoryCounterNameForTime(nowDate);
		int refreshCount = (int)GameState.Player.GetDailyCounterValue("BlackMarketRefresh", 0);
		int itemIndex = Convert.ToInt32(offerIndex);

        BlackMarketDailyPurchaseLog dailyLog = null;
        // The player's BlackMarketHistory must already exist, because it is read here without a
        // null check. If more than one entry matches, the last one wins.
        foreach (BlackMarketDailyPurchaseLog currentDay in GameState.Player.BlackMarketHistory.Days)
        {
            if (currentDay.DayKey == purchaseHistoryCounterName)
            {
                dailyLog = currentDay;
            }
        }
        
        if (dailyLog == null)
        {
            //Create a new Daily Log
            dailyLog = new BlackMarketDailyPurchaseLog();
            dailyLog.DayKey = purchaseHistoryCounterName;
            dailyLog.OfferSets = new List<BlackMarketOfferSet>();
			// The new day log is attached to the history before it is filled in, so the offer set
			// and slot added below are saved through it.
			GameState.Player.BlackMarketHistory.Days.Add(dailyLog);
        }
        
        BlackMarketOfferSet offerSet = null;
        foreach (BlackMarketOfferSet currentOfferSet in dailyLog.OfferSets)
        {
            if (currentOfferSet.RefreshCount == refreshCount)
            {
                offerSet = currentOfferSet;
            }
        }
        if (offerSet == null)
        {
            offerSet = new BlackMarketOfferSet();
            // Each refresh gets its own offer set, so the same slot number can be bought again
            // after a refresh on the same day.
            offerSet.RefreshCount = refreshCount;
            offerSet.Purchases = new List<BlackMarketPurchaseSlot>();
            dailyLog.OfferSets.Add(offerSet);
        }
        
        BlackMarketPurchaseSlot purchaseSlot = null;
        foreach (BlackMarketPurchaseSlot currentSlot in offerSet.Purchases)
        {
            if (currentSlot.SlotNumber == itemIndex)
            {
                purchaseSlot = currentSlot;
            }
        }
        // A slot that is already recorded for this day and refresh count is refused with false.
        if (purchaseSlot != null)
        {
            GameLog.warn("DUPLICATE PURCHASE " + offerName);
            return false;
        }
        purchaseSlot = new BlackMarketPurchaseSlot();
        purchaseSlot.SlotNumber = itemIndex;
        purchaseSlot.EntityTemplateOffered = offerName;
        purchaseSlot.Purchased = true;
        purchaseSlot.PurchaseQuantity = amountPurchased;
        purchaseSlot.CostEntityTemplateId = purchaseEntity;
        purchaseSlot.CostAmount = purchaseCost;
        offerSet.Purchases.Add(purchaseSlot);
        
        return true;
    }

    public bool IsInNowUTCPurchaseHistory(int itemIndex)
    {
		System.DateTime nowDate = NowUTC();
		string purchaseHistoryCounterName = GetPurchaseHistoryCounterNameForTime(nowDate);
		double refreshCount = GameState.Player.GetDailyCounterValue("BlackMarketRefresh", 0);
        // Only the current UTC day and the current refresh count are checked, so purchases from
        // before today's last refresh are not found.
        return IsInPurchaseHistory(purchaseHistoryCounterName, (int)refreshCount, itemIndex);
    }
    
    public bool IsInPurchaseHistory(string purchaseHistoryCounterName, int refreshCount, int itemIndex)
    {
        foreach (BlackMarketDailyPurchaseLog dailyLog in GameState.Player.BlackMarketHistory.Days)
        {
            if (dailyLog.DayKey == purchaseHistoryCounterName)
            {
                foreach (BlackMarketOfferSet offerSet in dailyLog.OfferSets)
                {
                    if (offerSet.RefreshCount == refreshCount)
                    {
                        foreach (BlackMarketPurchaseSlot slot in offerSet.Purchases)
                        {
                            if (slot.SlotNumber == itemIndex)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
        }
        
        return false;
    }

    public string LocalizedOfferName(string itemEtID)
	{
		if (JB.HasKey(itemEtID, "Resources"))
		{
			return JB.Loc(itemEtID, "Resources");	  
		}
        
		if (JB.HasKey(itemEtID, "Items"))
		{
			return JB.Loc(itemEtID, "Items");	   
		}
        
		List<GameObject> heroEntityTemplates = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("hero");
		foreach (GameObject heroEtCandidate in heroEntityTemplates)
		{
			if (heroEtCandidate.GetEntityTemplateId() == itemEtID)
			{
				return JB.Loc(itemEtID, "Classes");
			}
		}

        return string.Empty;
	}
    
    private System.DateTime NowUTC()
    {
		// Converts the projected server time in milliseconds into a UTC DateTime measured from the
		// Unix epoch.
		System.DateTime rootDate = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
		double currentTime = ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d;
		System.DateTime nowDate = rootDate.AddSeconds(currentTime);
		return nowDate;
    }
    
    private string GetPurchaseHistoryCounterNameForTime(System.DateTime nowDate)
    {
        string purchaseHistoryCounterName = string.Format("{0}_{1}_{2}", nowDate.Year, nowDate.Month, nowDate.Day);
        return purchaseHistoryCounterName;
    }

    private void ShowFlyUpForInboxedItem(string itemName, int itemQuantity)
    {
        string localizedMessage = JB.LocWithParams("inbox_defer", Hash.Create("item", GameObjectExtensions.FormatResourceAmount(itemName, itemQuantity)));
        ServiceLocator.UIManager.ShowFlyupText(localizedMessage, FlyupTextBehavior.DEFAULT);
    }
}

/// <summary>
/// Pairs an offer with a flag that BuyItem sets to true after a successful purchase.
/// </summary>
public class OfferElement
{
    public RollReward offer;
    public bool bought;
}
