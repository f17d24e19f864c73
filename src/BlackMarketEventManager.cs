/*
 * Reports which black market events are running and handles buying their items. An event is active
 * when its template carries no BlackMarketEventCollectionComponent, or when the projected server
 * time in seconds falls inside the component's start and end times. BuyItem checks and meets the
 * item's purchase requirements, shows or grants the item, logs stats, records the purchase in the
 * player's BlackMarketEventHistory and queues a transaction. LimitReached and GetPurchaseSlot read
 * back that same history, matching on event template id and slot number.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BlackMarketEventManager
{
	public BlackMarketEventManager()
	{
	}

    public bool HasActiveEvents()
    {
        // Activity is re-evaluated against the current time on every call; nothing is cached.
        List<string> actives = GetActiveEventEtIDs();
        return actives != null && actives.Count > 0;
    }

    public List<string> GetActiveEventEtIDs()
    {
        List<string> activeEvents = new List<string>();
        // Every template tagged "blackmarketeventcollection" is a candidate. The result keeps that
        // tag order, and the popup uses its first entry.
        List<GameObject> blackMarketEvents = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("blackmarketeventcollection");
        
        foreach (GameObject bme in blackMarketEvents)
        {
            if (IsEventActive(bme.GetEntityTemplateId()))
            {
                activeEvents.Add(bme.GetEntityTemplateId());
            }
        }

        return activeEvents;
    }

    public bool IsEventActive(string entityTemplateId)
    {
        // A template that cannot be found is treated as inactive rather than as an error.
        GameObject eventEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId, true);
        if (eventEntityTemplate == null)
        {
            return false;
        }

        if (!eventEntityTemplate.HasComponent<BlackMarketEventCollectionComponent>())
        {
            // debug event with no date constraints - active regardless of date.
            return true;
        }
        
        BlackMarketEventCollectionComponent eventComponent = eventEntityTemplate.GetComponent<BlackMarketEventCollectionComponent>();
        // Both bounds are inclusive and compared in seconds. For example, with start 1000 and end
        // 2000, a projected server time of 2000500 ms (2000.5 s) is inactive, while 2000000 ms
        // counts as active.
        if (ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d >= eventComponent.EventStartTime && ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d <= eventComponent.EventEndTime)
        {
            return true;
        }
        
        return false;
    }

    public BlackMarketEventCollectionItem[] GetCollectionItems(string eventEtID)
    {
        // Throws if the id is unknown or null. ShowBlackMarketEventPopup does not call this when no
        // event is active.
        GameObject eventEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(eventEtID);
        BlackMarketEventCollectionComponent collectionComponent = eventEntityTemplate.GetComponent<BlackMarketEventCollectionComponent>();
        
        // Stays null when the template has no collection component; BuyItem then returns false
        // without buying anything.
        BlackMarketEventCollectionItem[] items = null;
        if (collectionComponent != null)
        {
            items = collectionComponent.BlackMarketEventCollectionItems;
        }
        return items;
    }

    public bool BuyItem(string eventEtID, int itemIndex)
    {
        BlackMarketEventCollectionItem[] collectionItems = GetCollectionItems(eventEtID);
        if (collectionItems == null)
        {
            return false;
        }
        
        // itemIndex must lie inside the array, because an index out of range throws. A null entry
        // at a valid index is refused with false.
        BlackMarketEventCollectionItem item = collectionItems[itemIndex];
        if (item == null)
        {
            return false;
        }
        
        // This call both checks and spends the cost. Everything below runs only after the
        // requirements have been met.
        if (item.Purchase.CheckAndMeetRequirements())
        {
            string itemName = item.EntityTemplateId; 
            // Quantity is converted once here. The later Convert.ToInt32 calls on itemQuantity
            // leave the value unchanged.
            int itemQuantity = Convert.ToInt32(item.Quantity);
            
            GameObject purchasedItemEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(itemName);
            
            // Add item to inventory
            if (itemName == "e_resource_premium")
            {
                // Premium currency is granted locally at once and shown with a resource flyup.
                GameState.Player.GrantResource(itemName, itemQuantity);
                ServiceLocator.UIManager.ShowResourceFlyup(itemName, itemQuantity);
            }
            else if (itemName == "e_resource_coin" || itemName == "e_resource_upgradematerials")
            {
                // Coins and upgrade materials are not granted here. Only an "inbox_defer" flyup
                // text is shown for them.
                ShowFlyUpForInboxedItem(itemName, Convert.ToInt32(itemQuantity));
            }
            else if (purchasedItemEntityTemplate.GetComponent<ResourceComponent>() != null)
            {
                // Any other template with a ResourceComponent is granted directly, the same way as
                // premium.
                GameState.Player.GrantResource(itemName, itemQuantity);
                ServiceLocator.UIManager.ShowResourceFlyup(itemName, itemQuantity);
            }
            else  // is not resource - hence, is a hero
            {
                // Anything else is looked up among the hero templates. A match shows the inbox
                // flyup with the localized name; if nothing matches, nothing is shown.
                List<GameObject> heroEntityTemplates = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("hero");
                foreach (GameObject heroEtCandidate in heroEntityTemplates)
                {
                    if (heroEtCandidate.GetEntityTemplateId() == itemName)
                    {
                        string heroName = LocalizedItemName(itemName);
                        ShowFlyUpForInboxedItem(heroName, Convert.ToInt32(itemQuantity));
                    }
                }
            }

            // Logs the player's current amount of every event resource item after the purchase has
            // been made.
            TrackCurrentCollectedEventResourceItems(eventEtID);
            
            foreach (Requirement requirement in item.Purchase.Requirements)
            {
                // Only requirements of type ConsumeResourceRequirement produce a purchase stat and
                // a count stat. The value and quantity are formatted with "N0" thousands grouping.
                if (requirement.Type.Equals("ConsumeResourceRequirement"))
                {
                    ServiceLocator.Stats.Purchase(itemName, requirement.CounterName, Convert.ToInt32(requirement.Value), Convert.ToInt32(itemQuantity), "BlackMarketEvent", "BuyItem");
                    ServiceLocator.Stats.Count(eventEtID, "BuyItem", GameState.Player.PlayerId, itemName, requirement.CounterName, requirement.Value.ToString("N0"), itemQuantity.ToString("N0"));
                }
            }
                        
            // Updates the local purchase history before the server transaction is queued, so
            // LimitReached and GetPurchaseSlot already reflect this purchase.
            UpdateBlackMarketEventHistory(eventEtID, itemIndex, item);

            // The server is told the event and the slot index; the local changes above are made
            // without waiting for the transaction.
            BuyBlackMarketEventItemTransaction purchaseOfferTransaction = new BuyBlackMarketEventItemTransaction(eventEtID, Convert.ToInt32(itemIndex));
            purchaseOfferTransaction.queue();
            
            return true;
        }
        
        // Not enough funds
        return false;
    }
    
    /// <summary>
    /// Rebuilds the history rather than editing it in place. Logs for other events are copied over
    /// first and this event's log is appended last; inside that log, the slot being bought is moved
    /// to the end. For example, if event A has slots [0, 2], buying slot 2 gives [0, 2] with slot
    /// 2's Purchased one higher, and buying slot 1 gives [0, 2, 1] with slot 1 at Purchased = 1.
    /// </summary>
    private bool UpdateBlackMarketEventHistory(string eventEtID, int itemIndex, BlackMarketEventCollectionItem collectionItem)
    {
        // First time a player will ever have a Black Market Event Purchase History
        if (GameState.Player.BlackMarketEventHistory == null)
        {
            // Sets up an empty history on the first purchase. The loop below then reads its
            // PurchaseLogs, so that list must exist on a new history.
            GameState.Player.BlackMarketEventHistory = new BlackMarketEventHistory();
        }

        // NOTE: PurchaseLog for current BM event should be at the end of the PurchaseLogs
        BlackMarketEventHistory newHistory = new BlackMarketEventHistory();
        newHistory.PurchaseLogs = new List<BlackMarketEventPurchaseLog>();
        
        BlackMarketEventPurchaseLog currentPurchaseLog = null;
        foreach (BlackMarketEventPurchaseLog log in GameState.Player.BlackMarketEventHistory.PurchaseLogs)
        {
            if (log.EventEntityTemplateID.Equals(eventEtID))
            {
                currentPurchaseLog = log;
            } 
            else
            {
                newHistory.PurchaseLogs.Add(log);
            }
        }
        
        if (currentPurchaseLog == null)
        {
            currentPurchaseLog = new BlackMarketEventPurchaseLog();
            currentPurchaseLog.EventEntityTemplateID = eventEtID;
            currentPurchaseLog.PurchaseSlots = new List<BlackMarketEventPurchaseSlot>();
        }
        
        List<BlackMarketEventPurchaseSlot> newPurchaseSlots = new List<BlackMarketEventPurchaseSlot>();
        BlackMarketEventPurchaseSlot activeSlot = null;
        for (int i = 0; i < currentPurchaseLog.PurchaseSlots.Count; i++)
        {
            if (currentPurchaseLog.PurchaseSlots[i].SlotNumber == itemIndex)
            {
                activeSlot = currentPurchaseLog.PurchaseSlots[i];
            }
            else
            {
                newPurchaseSlots.Add(currentPurchaseLog.PurchaseSlots[i]);
            }
        }

        // Check Limit - if the limit is reached return a failure.
        if (activeSlot != null)
        {
            // The check uses equality. A slot already at its limit is refused before the history
            // is replaced, so the stored history stays as it was.
            if (activeSlot.Purchased == activeSlot.Limit)
            {
                GameLog.warn("Deal for slot " + itemIndex + " already reached max Limit");
                return false;
            }
            
            activeSlot.Purchased++;
        }
        // A new BM event slot has been purchased. We need to track the old slot data as well.
        else
        {
            activeSlot = new BlackMarketEventPurchaseSlot();
            activeSlot.SlotNumber = itemIndex;
            activeSlot.EntityTemplateOffered = collectionItem.EntityTemplateId;
            // The new slot copies the offer's quantity, requirements and limit at purchase time.
            // LimitReached later compares against this stored Limit, not the current offer's
            // limit.
            activeSlot.PurchaseQuantity = Convert.ToInt32(collectionItem.Quantity);
            activeSlot.PurchaseRequirements = collectionItem.Purchase;
            activeSlot.Limit = Convert.ToInt32(collectionItem.Limit);
            activeSlot.Purchased = 1;
        }
        newPurchaseSlots.Add(activeSlot);
        
        // Persist edits
        currentPurchaseLog.PurchaseSlots = newPurchaseSlots;
        newHistory.PurchaseLogs.Add(currentPurchaseLog);
        // Swaps in the rebuilt history object as a whole; the log and slot objects carried over
        // keep their identity.
        GameState.Player.BlackMarketEventHistory = newHistory;
        
        return true;
    }

    public void ShowBlackMarketEventPopup()
    {
        // The popup opens before any event is looked up, so it is shown even when no event is
        // active, with a null id and null item arrays.
        BlackMarketEventPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<BlackMarketEventPopup>("BlackMarketEventPopup", true, true);
        List<string> eventIDs = GetActiveEventEtIDs();
        string activeEventID = null;
        if (eventIDs != null && eventIDs.Count > 0)
        {
            activeEventID = eventIDs[0];
        }
        // Both item arrays are fetched only when there is an id, because GetCollectionItems and
        // GetEventResourceItems need a known template.
        popup.Init(activeEventID, activeEventID != null ? GetCollectionItems(activeEventID) : null, activeEventID != null ? GetEventResourceItems(activeEventID) : null);
    }

    public string[] GetEventResourceItems(string eventEtID)
    {
        GameObject eventEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(eventEtID);
        BlackMarketEventCollectionComponent collectionComponent = eventEntityTemplate.GetComponent<BlackMarketEventCollectionComponent>();

        string[] resourceItems = null;
        if (collectionComponent != null)
        {
            resourceItems = collectionComponent.EventResourceItems;
        }
        return resourceItems;
    }

    public bool LimitReached(string eventEtID, int itemIndex)
    {
        // A null history means nothing has been bought yet, so no limit is reached.
        if (GameState.Player.BlackMarketEventHistory == null)
        {
            return false;
        }
        
        BlackMarketEventPurchaseSlot currentSlot = GetPurchaseSlot(eventEtID, itemIndex);
        if (currentSlot != null)
        {
            // Uses >= here, whereas the purchase path refuses only when Purchased equals Limit.
            return currentSlot.Purchased >= currentSlot.Limit;
        }
        
        return false;
    }

    public BlackMarketEventPurchaseSlot GetPurchaseSlot(string eventEtID, int itemIndex)
    {
        // A null history means nothing has been bought yet, so there is no slot.
        if (GameState.Player.BlackMarketEventHistory == null)
        {
            return null;
        }
        // Returns the first slot with a matching number in the first log whose event id matches; a
        // missing event or slot gives null.
        foreach (BlackMarketEventPurchaseLog log in GameState.Player.BlackMarketEventHistory.PurchaseLogs)
        {
            if (log.EventEntityTemplateID.Equals(eventEtID))
            {
                foreach (BlackMarketEventPurchaseSlot slot in log.PurchaseSlots)
                {
                    if (slot.SlotNumber == itemIndex)
                    {
                        return slot;
                    }
                }
            }
        }

        return null;
    }

    public double TimeUntilEventEnds(string eventEtID)
    {
        GameObject eventEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(eventEtID);
        BlackMarketEventCollectionComponent collectionComponent = eventEntityTemplate.GetComponent<BlackMarketEventCollectionComponent>();
        double currentTime = ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d;
        // Result is in seconds, clamped so it never goes below 0. For example, with end 1000 and
        // now 1200, it returns 0 rather than -200.
        double timeUntilEventEnds = collectionComponent.EventEndTime - currentTime;
        return Math.Max(0, timeUntilEventEnds);
    }

    public string LocalizedItemName(string itemEtID)
	{
		// Lookup order is the Resources table, then Items, then the Classes table for hero
		// templates. An id found in none of these gives an empty string.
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

    private void ShowFlyUpForInboxedItem(string itemName, int itemQuantity)
    {
        // The message is the "inbox_defer" string with the formatted amount and item name filled
        // in as the "item" parameter.
        string localizedMessage = JB.LocWithParams("inbox_defer", Hash.Create("item", GameObjectExtensions.FormatResourceAmount(itemName, itemQuantity)));
        ServiceLocator.UIManager.ShowFlyupText(localizedMessage, FlyupTextBehavior.DEFAULT);
    }
    
    private void TrackCurrentCollectedEventResourceItems(string eventEtID)
    {
        string[] eventResourceItems = GetEventResourceItems(eventEtID);
        // Expects the event to have a collection component with a non-null EventResourceItems
        // array, since a foreach over null throws.
        foreach (string eventResourceEtID in eventResourceItems)
        {
            double currentQty = GameState.Player.GetResourceValue(eventResourceEtID);
            ServiceLocator.Stats.Count(eventEtID, "CollectedEventResourceItems", eventResourceEtID, currentQty.ToString("N0"));
        }
    }
}
