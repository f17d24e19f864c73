/*
 * Represents one inbox message and drives claiming or cancelling it. LoadFromServerData builds an
 * item from the server payload. Claim and Cancel check the in-progress flags, apply the local
 * effect for the message type, queue a server transaction, remove the item from the inbox
 * service's current list and resync the town HUD. An event message is claimed by splitting it into
 * new hero and resource inbox items; it records their generated ids in NewItems, which the claim
 * transaction sends to the server.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InboxItem
{
    /// <summary>
    /// These message type strings are matched in Claim, Cancel and CanClaim; any other type cannot
    /// be claimed.
    /// </summary>
    public const string     INBOX_ITEM_HERO     = "HeroGrant";
    public const string     INBOX_ITEM_RESOURCE = "ResourceGrant";
    public const string     INBOX_ITEM_EVENT    = "EventGrant";
    public const string     MESSAGE_SOURCE_SUBSCRIPTION = "Subscription";

    public string   MessageId;
    public string   MessageType;
    public string   MessageSource;
    public bool     IsAdminMessage;
    public string   AdminMessage;
    public int      Priority;
    public EntityPersistentData Hero;
    public long     SentOn;
    public string   SentFrom;
    /// <summary>
    /// Set when ClaimEvent adds new inbox items, telling callers that the inbox contents changed.
    /// </summary>
    public bool     DidDirty;

    /// <summary>
    /// These flags are never cleared, so once claiming or cancelling starts, the item refuses both
    /// Claim and Cancel for the rest of its lifetime.
    /// </summary>
    protected bool  IsClaiming;
    protected bool  IsCancelling;

    /// <summary>
    /// Filled only by ClaimEvent; it maps an Args key, or key_index for split items, to the message
    /// id of the inbox item created for it.
    /// </summary>
    protected Dictionary<string, string>    NewItems;

    public Dictionary<string, object>       Args;
    public List<string>                     Assets;

    public InboxItem()
    {
    }    

    /// <summary>
    /// Keys missing from data leave defaults. A hero is attached only when the "Hero" entry has a
    /// non-empty "Name", and it is built from its "PersistentData" and "InstanceId" entries.
    /// </summary>
    public static InboxItem LoadFromServerData(Dictionary<string, object> data)
    {
        InboxItem item = new InboxItem();
        if (data.ContainsKey("MessageId")) { item.MessageId = data["MessageId"] as string; }
        if (data.ContainsKey("MessageType")) { item.MessageType = data["MessageType"] as string; }
        if (data.ContainsKey("MessageSource")) { item.MessageSource = data["MessageSource"] as string; }
        if (data.ContainsKey("IsAdminMessage")) { item.IsAdminMessage = Convert.ToBoolean(data["IsAdminMessage"]); }
        // Uses ToString rather than a cast, so a non-string admin message is still stored as text.
        if (data.ContainsKey("AdminMessage")) { item.AdminMessage = data["AdminMessage"].ToString(); }
        if (data.ContainsKey("Priority")) { item.Priority = Convert.ToInt32(data["Priority"]); }
        if (data.ContainsKey("Hero"))
        {
            Dictionary<string, object> heroData = data["Hero"] as Dictionary<string, object>;
            if (heroData.ContainsKey("Name"))
            {
                string heroTemplateName = heroData["Name"].ToString();
                if (!string.IsNullOrEmpty(heroTemplateName))
                {
                    EntityPersistentData hero = new EntityPersistentData();
                    hero.EntityTemplateId = heroTemplateName;
                    hero.Load(heroData["PersistentData"] as Dictionary<string, object>);
                    hero.EntityId = heroData["InstanceId"] as string;
                    item.Hero = hero;
                }
            }
        }
        if (data.ContainsKey("SentOn")) { item.SentOn = Convert.ToInt64(data["SentOn"]); }
        if (data.ContainsKey("SentFrom")) { item.SentFrom = data["SentFrom"] as string; }
        // Args is stored by reference; the claim logic reads "Resource" and "Quantity" from it,
        // and event messages treat each of its keys as a reward.
        if (data.ContainsKey("Args")) { item.Args = data["Args"] as Dictionary<string, object>; }

        if (data.ContainsKey("Assets"))
        {
            List<object> assetList = data["Assets"] as List<object>;
            item.Assets = new List<string>();
            // Each asset entry is converted with ToString, so numeric entries are kept as their
            // text.
            foreach (object asset in assetList)
            {
                item.Assets.Add(asset.ToString());
            }
        }

        return item;
    }

    public void Cancel()
    {
        // Cancelling is refused while a claim or cancel is already under way, which keeps a second
        // transaction from being queued for the same message.
        if (CanCancel())
        {
            IsCancelling = true;
            switch(MessageType)
            {
                // Only hero messages have a local cancel effect; the other types just queue the
                // server cancel.
                case INBOX_ITEM_HERO: CancelHero(); break;
            }

            CancelInboxItemTransaction transaction = new CancelInboxItemTransaction(this.MessageId);
            transaction.queue();

            // Removed locally at once, without waiting for the queued transaction to complete.
            ServiceLocator.Inbox.CurrentItems.Remove(this);

            // Update townhud
            if (ServiceLocator.UIManager.TownHUD != null) { ServiceLocator.UIManager.TownHUD.SyncHUD(false); }
        }
    }

    public bool CanCancel()
    {
        if (IsClaiming)   { return false; }
        if (IsCancelling) { return false; }
        
        return true;
    }

    /// <summary>
    /// True only for resource messages whose resource the inbox service marks as needing a blocking
    /// claim; all other types return false.
    /// </summary>
    public bool RequiresBlockingClaim
    {
        get
        {
            bool requiresBlocking = false;
            if (this.MessageType == INBOX_ITEM_RESOURCE)
            {
                string resourceName = Args["Resource"] as string;
                requiresBlocking = ServiceLocator.Inbox.RequiresBlockingClaim(resourceName);
            }

            return requiresBlocking;
        }
    }

    /// <summary>
    /// Looks up the resource template without the second lookup option and reports its refill flag;
    /// non-resource messages and templates without a ResourceComponent return false.
    /// </summary>
    public bool IsResourceRefill
    {
        get
        {
            if (this.MessageType == INBOX_ITEM_RESOURCE)
            {
                string resource = Args["Resource"] as string;
                GameObject resourceTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(resource, false);
                ResourceComponent resourceComp = resourceTemplate.GetComponent<ResourceComponent>();
                if (resourceComp != null)
                {
                    return resourceComp.IsRefill;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// The claim path is chosen in a fixed order: refill first, then blocking claim, then the
    /// per-type handler. In every case the item is removed and the HUD is resynced.
    /// </summary>
    public void Claim(InboxUIItem item)
    {
        if (CanClaim())
        {
            IsClaiming = true;

            // Refills queue their own refill transaction inside ClaimResourceRefill, so the
            // generic claim transaction below is skipped for them.
            if (this.IsResourceRefill)
            {
                ClaimResourceRefill();
            }
            else if (RequiresBlockingClaim)
            {
                // The blocking path hands off to the UI item's BeginOpen and queues no transaction
                // here.
                item.BeginOpen();
            }
            else
            {
                switch (this.MessageType)
                {
                    case INBOX_ITEM_EVENT: ClaimEvent(); break;
                    case INBOX_ITEM_RESOURCE: ClaimResource(); break;
                    case INBOX_ITEM_HERO: ClaimHero(); break;
                }

                // NewItems is null unless the message was an event, so hero and resource claims
                // send only the message id's mapping as null.
                ClaimInboxItemTransaction transaction = new ClaimInboxItemTransaction(this.MessageId, this.NewItems);
                transaction.queue();
            }

            ServiceLocator.Inbox.CurrentItems.Remove(this);

            // Update townhud
            if (ServiceLocator.UIManager.TownHUD != null) { ServiceLocator.UIManager.TownHUD.SyncHUD(false); }
        }
    }

    /// <summary>
    /// Fires the hero template's "OnSell" trigger with the hero data, so cancelling a hero grant
    /// runs the same handling as selling that hero.
    /// </summary>
    public void CancelHero()
    {
        GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(Hero.EntityTemplateId);
        string triggerType = "OnSell";
        Dictionary<string, object> triggerParams = new Dictionary<string, object>();
        triggerParams["heroData"] = this.Hero;

        ServiceLocator.TriggerManager.HandleTrigger(entityTemplate, triggerType, triggerParams);
    }

    public bool CanClaim()
    {
        if (IsClaiming) { return false; }
        if (IsCancelling) { return false; }

        // Events can always be claimed; resources are checked against their cap and heroes against
        // the population cap, and both checks show an error flyup when they refuse.
        switch (MessageType)
        {
            case INBOX_ITEM_EVENT: return true;
            case INBOX_ITEM_RESOURCE: return CanClaimResource();
            case INBOX_ITEM_HERO: return CanClaimHero();
        }

        return false;
    }

    /// <summary>
    /// A resource with no MaxQuantityResource has no cap and is always claimable. Otherwise the
    /// player's current amount is compared with the value of the named cap resource, for example
    /// 500 coins against a cap of 500 refuses the claim.
    /// </summary>
    public bool CanClaimResource()
    {
        string resource = Args["Resource"] as string;
        double intialQuant = GameState.Player.GetResourceValue(resource);
        GameObject resourceTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(resource);
        ResourceComponent resourceComp = resourceTemplate.GetComponent<ResourceComponent>();

        if (!string.IsNullOrEmpty(resourceComp.MaxQuantityResource))
        {
            double max = GameState.Player.GetResourceValue(resourceComp.MaxQuantityResource);
            if (intialQuant >= max)
            {
                if (resource == "e_resource_coin")
                {
                    if (GameState.Map.HasBuilding("e_building_coinvault_base"))
                        ServiceLocator.UIManager.ShowFlyupText(JB.Loc("error_at_cap_" + resource), FlyupTextBehavior.ERROR);
                    else
                        ServiceLocator.UIManager.ShowFlyupText(JB.Loc("error_at_cap_" + resource), FlyupTextBehavior.ERROR);
                }
                else if (resource == "e_resource_upgradematerials")
                {
                    if (GameState.Map.HasBuilding("e_building_upgradematerialvault_base"))
                        ServiceLocator.UIManager.ShowFlyupText(JB.Loc("error_at_cap_" + resource), FlyupTextBehavior.ERROR);
                    else
                        ServiceLocator.UIManager.ShowFlyupText(JB.Loc("error_at_cap_" + resource), FlyupTextBehavior.ERROR);
                }
                else if (resource == "e_resource_food")
                {
                    if (GameState.Map.HasBuilding("e_building_foodcapacity_base"))
                        ServiceLocator.UIManager.ShowFlyupText(JB.Loc("error_at_cap_" + resource), FlyupTextBehavior.ERROR);
                    else
                        ServiceLocator.UIManager.ShowFlyupText(JB.Loc("error_at_cap_" + resource), FlyupTextBehavior.ERROR);
                }
                else
                {
                    ServiceLocator.UIManager.ShowFlyupText(JB.Loc("error_at_cap_" + resource), FlyupTextBehavior.ERROR);
                }
                // The claim is refused when the amount is at or above the cap, whichever message
                // was shown.
                return false;
            }
        }

        return true;
    }

    public bool CanClaimHero()
    {
        if (GameState.Player.IsAtPopulationCap)
        { 
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("recruitment_max_heroes"), FlyupTextBehavior.ERROR); 
            return false; 
        }

        return true;
    }

    /// <summary>
    /// Grants the refill resource and amount the template defines, not the message's own
    /// "Resource", then shows a flyup and queues the refill-specific claim transaction.
    /// </summary>
    public void ClaimResourceRefill()
    {
        string resource = Args["Resource"] as string;
        GameObject resourceTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(resource, false);
        ResourceComponent resourceComp = resourceTemplate.GetComponent<ResourceComponent>();

        string claimResource = resourceComp.GetRefillResource();
        int claimResourceValue = resourceComp.GetRefillAmount();
        GameState.Player.GrantResource(claimResource, claimResourceValue);

        // Display it in HUD
        ServiceLocator.UIManager.ShowResourceFlyup(claimResource, claimResourceValue);

        // Mark claimed
        ClaimResourceRefillInboxTransaction transaction = new ClaimResourceRefillInboxTransaction(this.MessageId);
        transaction.queue();
    }

    public void ClaimResource()
    {
        string resource = Args["Resource"] as string;
        double quant = Convert.ToDouble(Args["Quantity"]);
        GameState.Player.GrantResource(resource, quant);

        // Premium resources are purchased by inbox
        if (resource == "e_resource_premium")
        {
            if (this.IsAdminMessage)
            {
                // Premium currency grants are also recorded as a purchase of quantity 1 worth the
                // granted amount, tagged "admin" or "inbox" depending on IsAdminMessage.
                ServiceLocator.Stats.Purchase("e_resource_premium", "admin", 1, (int)quant, "admin");
            }
            else
            {
                ServiceLocator.Stats.Purchase("e_resource_premium", "inbox", 1, (int)quant, "inbox");
            }
        }

        ServiceLocator.EventManager.Track(resource, (int)quant, "Inbox");
    }

    /// <summary>
    /// Adds or replaces the hero by entity id, then measures defensive power before and after; only
    /// a positive gain is tracked, for example 120 to 150 tracks 30.
    /// </summary>
    public void ClaimHero()
    {
        int intialPower = GameState.Player.GetDefensivePower();

        GameState.Player.Heroes[this.Hero.EntityId] = this.Hero;

        int newPower = GameState.Player.GetDefensivePower();
        if (newPower - intialPower > 0)
        {
            ServiceLocator.EventManager.Track("e_resource_power", newPower - intialPower, string.Empty);
        }
    }

    public void ClaimEvent()
    {
        // Reset on each call so NewItems lists only the items created by this claim.
        this.NewItems = new Dictionary<string, string>();
        if (this.Hero != null && !string.IsNullOrEmpty(this.Hero.EntityTemplateId))
        {
            InboxItem item = new InboxItem();
            item.Args = new Dictionary<string, object>();
            item.Hero = this.Hero;
            item.MessageId = System.Guid.NewGuid().ToString();
            item.MessageType = INBOX_ITEM_HERO;
            // A hero from an event becomes its own hero inbox item with priority 2; resource items
            // made by AddEventItem get priority 1.
            item.Priority = 2;
            item.SentOn = (long)(ServiceLocator.time.gameTime / 1000);
            this.NewItems["Hero"] = item.MessageId;
            ServiceLocator.Inbox.AddInboxItem(item);
            this.DidDirty = true;
        }

        foreach (KeyValuePair<string, object> item in this.Args)
        {
            // These keys describe the event itself rather than a reward, so they are not turned
            // into inbox items.
            if (item.Key == "EventTitle" 
                || item.Key == "EventRank" 
                || item.Key == "EventIcon")
            { 
                continue; 
            }

            GameObject resourceTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(item.Key, false);
            ResourceComponent resourceComp = resourceTemplate.GetComponent<ResourceComponent>();
            // Non-stackable resources are split into one item per unit. For example, a quantity of
            // 3 creates three items with quantity "1", recorded under key_0, key_1 and key_2.
            if (resourceComp != null && resourceComp.NotStackableInInbox)
            {
                // A quantity of zero or less creates no items for that key, but DidDirty is still
                // set.
                int quant = Convert.ToInt32(item.Value);
                for (int i = 0; i < quant; i++)
                {
                    InboxItem inboxItem = AddEventItem(item.Key, "1");
                    this.NewItems[item.Key + "_" + i] = inboxItem.MessageId;
                }
            }
            else
            {
                // Stackable resources keep the original quantity object unchanged in a single
                // item.
                InboxItem inboxItem = AddEventItem(item.Key, item.Value);
                this.NewItems[item.Key] = inboxItem.MessageId;
            }
            this.DidDirty = true;
        }
    }

    /// <summary>
    /// Builds a resource inbox item with a fresh GUID message id and registers it with the inbox
    /// service. SentOn is game time divided by 1000 and truncated.
    /// </summary>
    public InboxItem AddEventItem(string resource, object quantity)
    {
        InboxItem item = new InboxItem();
        item.Args = new Dictionary<string, object>();
        item.Args["Resource"] = resource;
        item.Args["Quantity"] = quantity;
        item.MessageId = System.Guid.NewGuid().ToString();
        item.MessageType = INBOX_ITEM_RESOURCE;
        item.Priority = 1;
        item.SentOn = (long)(ServiceLocator.time.gameTime / 1000);
        ServiceLocator.Inbox.AddInboxItem(item);

        return item;
    }
}
