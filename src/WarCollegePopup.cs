/*
 * Runs the popup of a PvP crafting building. It shows a scrolling grid of craftable units taken
 * from the template's Shop list, and five slot items for units that are stored or in production.
 * Setup reads the ids from the interaction controller, builds everything through SetupShop and
 * hides the bottom HUD, which Close shows again. Fixture crafting data is looked up fresh by
 * EntityId on each use. A purchase runs from a slot click through PurchaseSlot's checks to
 * StartCraftingItem, TryAddTroopItem and RefreshShop. Rushing charges premium currency and queues
 * rush transactions, and Update syncs the countdown and slots every frame.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Hashtable=System.Collections.Generic.Dictionary<string, object>;

public class WarCollegePopup : PopupBehavior {
    public GameObject[] TroopRoots;
    public UILabel TitleLabel;
    public UILabel TotalDurationLabel;
    public UILabel RushCostLabel;
    public GameObject RushButton;
    public GameObject RushRoot;
    public GameObject TrainingRoot;
    public GameObject GemIcon;
    public UIGrid TrainingGrid;
    /// <summary>
    /// Five TrainTroopItem slots, one per TroopRoots entry, created once in SetupShop; slots from
    /// index TotalSpace upward are hidden.
    /// </summary>
    protected List<TrainTroopItem> Troops;
    /// <summary>
    /// Grid entries, one per Shop entry in shop order, built once while this list is empty.
    /// </summary>
    protected List<GameObject> AvailableUnits;

    protected PvpCraftingComponent CraftingComponent;
    protected string EntityTemplateId;
    public string EntityId;

    /// <summary>
    /// Set by a successful purchase; Close reschedules local notifications only when it is true.
    /// </summary>
    protected bool startedNewCrafting = false;

    /// <summary>
    /// Kept in a field so that PurchaseSlot, which takes no arguments, can be invoked again by name
    /// from the out-of-resource popup.
    /// </summary>
    protected int clickedIndex = -1;
    public void Setup(InteractionController controller) {
        EntityId = controller.EntityId;
        EntityTemplateId = controller.EntityTemplateId;

        var e = ServiceLocator.EntityTemplates.getEntityTemplateByName(EntityTemplateId);
        CraftingComponent = e.GetComponent<PvpCraftingComponent>();
        AvailableUnits = new List<GameObject>();
        // The grid stays hidden while it is filled and is shown in OnOpen.
        TrainingGrid.gameObject.SetActive(false);
        SetupShop();

        ServiceLocator.UIManager.TownHUD.HideBottomHUD();
        ServiceLocator.UIManager.OnPopupReady(this);
    }

    /// <summary>
    /// Empties the visible slots and hides the rest up to the fifth, then lets SetupShop refill
    /// them from the fixture data.
    /// </summary>
    public void Reset() {
        for (int i = 0; i < TotalSpace; i++) {
            Troops[i].SetupEmpty(this);
        }
        // disable the rest
        for (int i = TotalSpace; i < 5; i++) {
            Troops[i].gameObject.SetActive(false);
        }
        SetupShop();
    }
    public override void OnOpen() {
        base.OnOpen();
        // Reapplies panel depth 9 to every grid entry, the same depth AddCreatureOption gives
        // them.
        for (int i=0; i<AvailableUnits.Count; i++) {
           AvailableUnits[i].GetComponent<UIPanel>().depth = 9;
        }
        TrainingGrid.gameObject.SetActive(true);
    }

    public void SetupSlot(string etName, int index) {
        GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(etName);
        ShopComponent shop = entityTemplate.GetComponent<ShopComponent>();
        Dictionary<string, object> options = new Dictionary<string, object>();
        options["BuildingID"] = EntityId;
        RequirementCheckResult lockResult = shop.ShopRequirements.Check("Locked", null, options);
        if (!lockResult.Success) {
        }

        Dictionary<string, int> purchaseCost = shop.ShopRequirements.GetConsumeAmounts("Purchase");
        if (purchaseCost.ContainsKey("e_resource_upgradematerials")) {
        }
        var assetComp = entityTemplate.GetComponent<AssetComponent>();
        // The index is the entry's position in the Shop list, which OnSlotClicked later receives.
        AddCreatureOption(etName, index);
   }
    /// <summary>
    /// Loads a LabCreatureItem prefab, lets drags on it scroll the scroll view that is the grid's
    /// parent, and initialises it for crafting with this popup as owner. The scale is reset after
    /// AddChild.
    /// </summary>
    protected void AddCreatureOption(string etId, int index) {
        GameObject usageItem = ServiceLocator.ResourceCache.FetchPrefabFromDisk("LabCreatureItem");
        usageItem.GetComponent<UIDragScrollView>().scrollView = TrainingGrid.transform.parent.gameObject.GetComponent<UIScrollView>();
        usageItem.GetComponent<PVPResearchItem>().InitForCrafting(etId, this);
        usageItem.GetComponent<PVPResearchItem>().Index = index;
        usageItem.GetComponent<UIPanel>().depth = 9;
        TrainingGrid.AddChild(usageItem.transform);
        usageItem.transform.localScale = Vector3.one;
        AvailableUnits.Add(usageItem);
    }

    /// <summary>
    /// Builds the grid only on the first call and the five slots only once. It then feeds each
    /// stored unit and each production through TryAddTroopItem, empties the later visible slots and
    /// hides the ones past TotalSpace. For example, with TotalSpace 4, one stored unit and two
    /// productions, slots from index 3 are emptied and slot 4 is hidden.
    /// </summary>
    public void SetupShop() {
        if (AvailableUnits.Count == 0) {
            int i = 0;
            foreach (var shopEtId in CraftingComponent.Shop) {
                SetupSlot(shopEtId, i);
                i++;
            }
        }


        
        if (Troops == null) {
            Troops = new List<TrainTroopItem>();
            for (int i=0; i<5; ++i) {
                GameObject go = ServiceLocator.ResourceCache.FetchPrefabFromDisk("TroopTrainItemNew");
                TroopRoots[i].AddChild(go);
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = Vector3.zero;
                Troops.Add(go.GetComponent<TrainTroopItem>());
            }
        }

        PvpCraftingData fixtureData = GameState.Map.Fixtures[EntityId].PvpCrafting;
        // Iterates the keys but names the slot by the stored entry's EntityTemplateId, and passes
        // start time 0.
        foreach (string etId in fixtureData.StoredUnits.Keys) {
            string unitName = fixtureData.StoredUnits[etId].EntityTemplateId;
            TryAddTroopItem(unitName, 0);
        }

        for (int i=0; i<fixtureData.CurrentProductions.Count; ++i) {
            string unitName = fixtureData.CurrentProductions[i].ItemName;
            var sortTime = fixtureData.CurrentProductions[i].SortTime;
            TryAddTroopItem(unitName, sortTime);
        }

        // Emptying starts after the count of stored entries plus productions, not after the count
        // of slots they occupy.
        for (int i=fixtureData.CurrentProductions.Count + fixtureData.StoredUnits.Keys.Count; i < TotalSpace; ++i) {
            Troops[i].SetupEmpty(this);
        }

        for (int i=TotalSpace; i<5; ++i) {
            Troops[i].gameObject.SetActive(false);
        }

        RefreshShop();
    }

    public void RefreshShop() {
        // The shop counts as full when no space is left, or per unit when SpaceLeft is below that
        // unit's RequiredSlots.
        bool isFull = (SpaceLeft <= 0);
        for (int i = 0; i < CraftingComponent.Shop.Count; i++) {
            string etId = CraftingComponent.Shop[i];
            int numHave = GameState.Map.Fixtures[EntityId].PvpCrafting.NumUnitsStored(etId);
            if (isFull) {
                setFullState(etId, i, true);
            } else {
                GameObject shopEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(etId);
                ShopComponent shop = shopEntityTemplate.GetComponent<ShopComponent>();
                if (SpaceLeft < shop.RequiredSlots) {
                    setFullState(etId, i, true);
                }
                else {
                    setFullState(etId, i, false);
                }
            }
        }
        // Locked grid entries are skipped; the others reset their colour and are marked
        // unavailable if any slot already holds that unit, so each unit type fills at most one
        // slot.
        foreach (GameObject etItem in AvailableUnits) {
            if (etItem.GetComponent<PVPResearchItem>().isLocked == true) {
                continue;
            }
            etItem.GetComponent<PVPResearchItem>().SetColor();
            foreach (var troopItem in Troops) {
                if (troopItem.EtId == etItem.GetComponent<PVPResearchItem>().ItemEtId) {
                    etItem.GetComponent<PVPResearchItem>().SetupUnavailable();
                }
            }
           
        }
        
        

        RefreshLabels();
    }

    /// <summary>
    /// Each sync re-evaluates space, availability and the title count.
    /// </summary>
    public override void OnSync() {
        RefreshShop();
    }

    protected void setFullState(string etId, int index, bool isFull) {
        var shopEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(etId);
        var shop = shopEntityTemplate.GetComponent<ShopComponent>();
        Dictionary<string, object> options = new Dictionary<string, object>();
        options["BuildingID"] = EntityId;
        if (isFull) {
        } else if (shop.ShopRequirements.Check("Locked", null, options).Success) {
        }
    }
    protected void setLockedState(int index, bool isLocked) {
    }

    public void Update() {
        UpdateCountdown();
        foreach (var troop in Troops) {
            troop.Sync();
        }
    }

    /// <summary>
    /// The rush button is hidden when no time is left or the cost is zero, and otherwise shows the
    /// cost with the gem icon. CostToRush is recomputed every frame.
    /// </summary>
    protected void UpdateCountdown() {
        TotalDurationLabel.text = Util.FormatTime(TotalTimeLeft);
        int rushCost = CostToRush;
        if (TotalTimeLeft == 0) {
            RushRoot.SetActive(false);
        } else if (rushCost == 0) {
            RushRoot.SetActive(false);
        } else {
            RushRoot.SetActive(true);
            RushCostLabel.text = rushCost.ToString();
            RushCostLabel.gameObject.transform.setLocalX(7f);
            GemIcon.SetActive(true);
        }
    }

    /// <summary>
    /// Refunds the production through the crafting manager, then clears the slot and rebuilds
    /// through Reset.
    /// </summary>
    public void TryRemove(TrainTroopItem item) {
        ServiceLocator.PvpCraftingManager.RefundProduction(GameState.Map.Fixtures[EntityId], item.EtId);
        RemoveTrainTroopItem(item);
    }

    /// <summary>
    /// Queues the server transaction for one unit and also applies the start locally; the local
    /// call's return value becomes the slot's start time.
    /// </summary>
    public double  StartCraftingItem(string etId) {
        var transaction = new StartPvpCraftingTransaction(EntityId, etId, 1);
        transaction.queue();
   
        return CraftingComponent.StartCrafting(GameState.Map.Fixtures[EntityId].PvpCrafting, etId);
    }

    public void RushSingleTroop(TrainTroopItem item) {
        // The local rush runs first because its result is what the transaction sends.
        var crafted = CraftingComponent.RushCraftingItem(GameState.Map.Fixtures[EntityId].PvpCrafting, item.EtId);
        var transaction = new RushPvpCraftingTransaction(EntityId, crafted, item.EtId);
        transaction.queue();
        RefreshShop();
    }

    public void RushAllTroops() {
        var crafted = CraftingComponent.RushAllCrafting(GameState.Map.Fixtures[EntityId].PvpCrafting, CostToRush);
        // An empty unit id marks the transaction as covering all crafting.
        var transaction = new RushPvpCraftingTransaction(EntityId, crafted, string.Empty);
        transaction.queue();
        RefreshShop();
    }

    public void RemoveTrainTroopItem(TrainTroopItem item) {
        item.SetupEmpty(this);
        Reset();
    }

    /// <summary>
    /// isNewTroop becomes true when a slot already holds etId; in that case an error flyup shows
    /// and nothing is added.
    /// </summary>
    protected void TryAddTroopItem(string etId, double startTime) {
        bool isNewTroop = false;
        foreach (var troop in Troops) {
            if (troop.EtId == etId) {
                isNewTroop = true;
                ServiceLocator.UIManager.ShowFlyupText(
                    JB.Loc("arcane_armory_full_flyup"),
                    FlyupTextBehavior.ERROR
                );
                break;
            }
        }
        if (isNewTroop == false) {
            AddTroopTrainItem(etId, startTime);
        }
    }

    /// <summary>
    /// Fills the first empty slot only; when none is empty nothing is added, but the title is still
    /// refreshed.
    /// </summary>
    protected void AddTroopTrainItem(string etName, double startTime) {
        foreach (var troop in Troops) {
            if (troop.isEmpty) {
                troop.Setup(etName, EntityId, this);
                break;
            }
        }
        RefreshLabels();
    }

    protected void RefreshLabels() {
        // For example, "<armory title> 3/5" with three slots stored and five storage slots.
        TitleLabel.text = JB.Loc("armory_title", "Buildings") +" "+NumSlotsStored+"/"+TotalSpace;
    }

    /// <summary>
    /// Taken from the template's StorageSlots; the slot loops run up to five items.
    /// </summary>
    public int TotalSpace {
        get {
             return CraftingComponent.StorageSlots;
        }
    }
     public int TotalTraining {
        get {
            return GameState.Map.Fixtures[EntityId].PvpCrafting.NumSlotsInProduction;
        }
     }
     
     public int QueueSpaceLeft {
        get {
           return CraftingComponent.GetQueueSpaceLeft(GameState.Map.Fixtures[EntityId].PvpCrafting);
        }
     }
     
      public int SpaceLeft {
        get {
            return CraftingComponent.GetSpaceLeft(GameState.Map.Fixtures[EntityId].PvpCrafting);
        }
     }
     public int NumSlotsStored {
        get {
            return GameState.Map.Fixtures[EntityId].PvpCrafting.NumSlotsStored;
        }
    }

 
     /// <summary>
     /// Sums TotalTimeRequired over all five slot items, whether shown or not.
     /// </summary>
     public double TotalTimeLeft {
        get {
            double time = 0.0;
            foreach (var myTroop in Troops) {
                time += myTroop.TotalTimeRequired();
            }
            return time;
        }
     }
     /// <summary>
     /// Truncates the remaining time to whole seconds and asks the first Shop entry's Rush
     /// requirement for its cost, with preventFree set. It falls back to 9999 when no premium
     /// amount is returned, and requires Shop to be non-empty.
     /// </summary>
     public int CostToRush {
        get {
            if (TotalTimeLeft == 0) {
                return 0;
            }
            int actualTime = (int)TotalTimeLeft;
            GameObject troopEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(CraftingComponent.Shop[0]);
            ShopComponent shop = troopEntityTemplate.GetComponent<ShopComponent>();
            Dictionary<string, object> options = new Dictionary<string, object>();
            options["timeRemaining"] = actualTime;
            options["preventFree"] = true;
            Dictionary<string, int> consumeAmounts = shop.ShopRequirements.GetConsumeAmounts("Rush", options);
            int rushCost = 9999;
            if (consumeAmounts.ContainsKey("e_resource_premium")) {
                rushCost = consumeAmounts["e_resource_premium"];
            }
            return rushCost;
        }
    }

    public int GetNumTraining(string etId) {
        return GameState.Map.Fixtures[EntityId].PvpCrafting.NumUnitsInProduction(etId);
    }

    public void OnRushClicked() {
        int time = (int)TotalTimeLeft;
        if (time == 0) {
            return;
        }
        GameObject troopEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(CraftingComponent.Shop[0]);
        ShopComponent shop = troopEntityTemplate.GetComponent<ShopComponent>();
        // A speed rush skips confirmation. Otherwise a RushPopup opens with plural text when more
        // than one production runs, and calls OnRushConfirmed by name.
        if (shop.ShopRequirements.IsSpeedRush(time)) {
            OnRushConfirmed();
        } else {
            ServiceLocator.Stats.Count("ui", "rush_prompt", "pvp_craft", CraftingComponent.Shop[0]);
            var popup = ServiceLocator.UIManager.OpenPopupImmediate<RushPopup>("RushPopup", true, false);
            if (GameState.Map.Fixtures[EntityId].PvpCrafting.CurrentProductions.Count > 1) {
                string str = JB.Loc("armory_training_rush_body_plural");
                popup.Setup(JB.Loc("armory_training_rush_title_plural"), str, "OK", this, "OnRushConfirmed", time, shop.ShopRequirements, -1, true, "", "");
            } else {
                string str = JB.Loc("armory_training_rush_body");
                popup.Setup(JB.Loc("armory_training_rush_title"), str, "OK", this, "OnRushConfirmed", time, shop.ShopRequirements, -1, true, "", "");
            }
        }
    }

    public void OnRushConfirmed() {
        // CostToRush is still read from the unchanged timers here, so RushAllTroops must run after
        // this deduction; once the rush completes, the time would be 0 and the cost 0.
        if (GameState.Player.GetResourceValue("e_resource_premium") >= CostToRush) {
            ServiceLocator.Stats.Count("ui", "rush_complete", "pvp_craft", CraftingComponent.Shop[0]);
            ServiceLocator.Stats.Purchase("e_resource_time_seconds", "e_resource_premium",
                CostToRush, (int)TotalTimeLeft, "crafting", "rush");
            GameState.Player.GrantResource("e_resource_premium", -1 * CostToRush);

            ServiceLocator.UIManager.TownHUD.SyncHUD();

            RushAllTroops();
        } else {
            var pack = new Dictionary<string, int>();
            // Asks only for the shortfall, so a cost of 50 with 30 held requests 20, and
            // confirming retries OnRushConfirmed.
            pack["e_resource_premium"] = CostToRush - (int)GameState.Player.GetResourceValue("e_resource_premium");
            ServiceLocator.UIManager.ShowOutOfResource(pack, "craft_rush", "rush_all", this, "OnRushConfirmed");
            ServiceLocator.Stats.Count("ui", "rush_fail", "pvp_craft", CraftingComponent.Shop[0]);
        }
    }

    public void OnSlotClicked(int index) {
        clickedIndex = index;
        PurchaseSlot();
   }
    
    /// <summary>
    /// Checks run in order: valid index, unit not already in a slot, unit unlocked, any space left,
    /// enough space for RequiredSlots, and purchase requirements met. Only then is the purchase
    /// processed and crafting started. For example, SpaceLeft 1 with RequiredSlots 2 shows
    /// "&lt;name&gt; requires 2 slots".
    /// </summary>
    protected void PurchaseSlot() {
        if (clickedIndex < 0 || clickedIndex >= CraftingComponent.Shop.Count) {
            return;
        }
        GameObject troopEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(CraftingComponent.Shop[clickedIndex]);
        foreach (var troop in Troops) {
            if (troop.EtId == CraftingComponent.Shop[clickedIndex]) {
                ServiceLocator.UIManager.ShowFlyupText(
                    JB.LocWithParams(
                        "arcane_armory_creature_max_flyup",
                        new Hash() {
                            {"creature", troopEntityTemplate.GetFriendlyName()},
                        }),
                    FlyupTextBehavior.ERROR
                );
                return;
            }
        }
        ShopComponent shop = troopEntityTemplate.GetComponent<ShopComponent>();
        var options = new Dictionary<string, object>();
        options["BuildingID"] = EntityId;
        if (!shop.ShopRequirements.Check("Locked", null, options).Success) {
            ServiceLocator.UIManager.ShowFlyupText(
                shop.ShopRequirements.GetLocalizedMessage("Locked", options),
                FlyupTextBehavior.ERROR
            );
            return;
        }
        if (SpaceLeft <= 0) {
            ServiceLocator.UIManager.ShowFlyupText(
                JB.Loc("arcane_armory_full_flyup"),
                FlyupTextBehavior.ERROR
            );
            return;
        }
        if (SpaceLeft < shop.RequiredSlots) {
                        ServiceLocator.UIManager.ShowFlyupText(
                            troopEntityTemplate.GetFriendlyName()+" requires " + shop.RequiredSlots+" slots",
                            FlyupTextBehavior.ERROR
                        );
                        return;
                    }
        if (shop.ShopRequirements.Check("Purchase", null, options).Success) {
            shop.ShopRequirements.Process("Purchase", null, options);
        } else {
            HandleBuyFail(shop);
            return;
        }
        startedNewCrafting = true;

        double startTime = StartCraftingItem(CraftingComponent.Shop[clickedIndex]);
        // The duplicate check inside TryAddTroopItem cannot fire here, because the same check
        // returned earlier.
        TryAddTroopItem(CraftingComponent.Shop[clickedIndex], startTime);
        RefreshShop();
    }

    /// <summary>
    /// Examines only the first resource with a positive delta. If that delta plus the current
    /// amount exceeds the stored capacity, for example 200 plus 900 against 1000, it shows the
    /// purchase message and stops. Otherwise it opens the out-of-resource popup with all the
    /// amounts, which retries PurchaseSlot using the stored clickedIndex and logs any spend.
    /// </summary>
    public void HandleBuyFail(ShopComponent shop) {
        Dictionary<string, int> amounts = shop.ShopRequirements.GetConsumeDeltas("Purchase");
        bool isCost = false;
        foreach (var key in amounts.Keys) {
            if (amounts[key] > 0) {
                if (amounts[key] + GameState.Player.GetResourceValue(key) > GameState.Player.GetResourceValue(key+"_capacity")) {
                    ServiceLocator.UIManager.ShowFlyupText(
                        shop.ShopRequirements.GetLocalizedMessage("Purchase"),
                        FlyupTextBehavior.ERROR
                    );
                    return;
                }
                isCost = true;
                break;
            }
        }
        if (isCost) {
            var popup = ServiceLocator.UIManager.ShowOutOfResource(amounts, "craft_start", shop.GetEntityTemplateId(), this, "PurchaseSlot");
            if (popup != null) {
                popup.SpendCallback = (requiredResource, paidResource, gemCost, quantityPurchased) => {
                    ServiceLocator.Stats.Purchase(requiredResource, paidResource, gemCost, quantityPurchased,
                          "crafting", "buy", shop.GetEntityTemplateId());
                };
            }
        }
    }

    /// <summary>
    /// Parameterless entry points that route to OnSlotClicked with fixed indices 0 through 4.
    /// </summary>
    public void OnSlotClicked0() {
       OnSlotClicked(0);
   }
    public void OnSlotClicked1() {
       OnSlotClicked(1);
   }
    public void OnSlotClicked2() {
       OnSlotClicked(2);
   }
    public void OnSlotClicked3() {
       OnSlotClicked(3);
   }
    public void OnSlotClicked4() {
       OnSlotClicked(4);
   }
    
    /// <summary>
    /// Opens the description panel and sets it up for the chosen unit.
    /// </summary>
    public void OnInfoClicked(string itemEtId) {
        TroopDescriptionPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<TroopDescriptionPopup> ("TroopDescriptionPanel", true);
        popup.Setup(itemEtId);
    }

    /// <summary>
    /// Notifications are rescheduled only if crafting was started during this visit; the bottom HUD
    /// hidden in Setup is shown again.
    /// </summary>
    public override void Close() {
        if (startedNewCrafting) {
            ServiceLocator.LocalNotifManager.ScheduleAllNotifs();

        }
        ServiceLocator.UIManager.TownHUD.ShowBottomHUD();
        base.Close();
    }
}
