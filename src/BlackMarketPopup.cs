/*
 * Shows the daily market offers and handles buying and paid refreshes. Init passes the offers to
 * RefreshContent, which stores them in the manager's index-to-offer dictionary, builds the cards
 * in a coroutine and updates the resource and refresh-cost labels. Update counts down to the next
 * UTC midnight reset and closes the popup when it arrives. A purchase flows from the card to
 * AttemptBuyItem, through an optional premium confirmation, to OnPurchaseConfirm. A refresh flows
 * from RefreshButtonClicked, through an optional confirmation, to OnRefreshPurchaseConfirm, which
 * queues a server transaction; OnRefreshOffers then rebuilds the grid, and loadingNewOffers blocks
 * repeated refresh presses meanwhile.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BlackMarketPopup : PopupBehavior, IBlackMarketItem {
	
	public UILabel TitleLabel;
	public UILabel RefreshInfoLabel;
	public UILabel RefreshButtonLabel;
	public UILabel RefreshCurrencyLabel;
	public UIScrollView ScrollView;
	public GameObject ItemsRoot;
  public UIGrid ItemsGrid;
  public UILabel ResourceArchonLabel;
  public UILabel ResourceGoldLabel;
  public UILabel ResourceHCLabel;
	public UIProgressBar ArchonBar;
	public UIProgressBar CoinBar;
	/// <summary>
	/// Holds the cards in dictionary enumeration order; OnPurchaseConfirm indexes it by the offer
	/// key converted to int, so it relies on keys 0..n-1 appearing in that order.
	/// </summary>
	List<GameObject> items;
	/// <summary>
	/// Set when a refresh starts; while true, further refresh presses are ignored.
	/// </summary>
	bool loadingNewOffers;
	
	public void Init(List<RollReward> offers) {
		RefreshContent(offers);
		
		TitleLabel.text = JB.Loc("e_building_blackmarket_00_title", "Buildings"); 
		RefreshButtonLabel.text = JB.Loc("forge_refill_label");
		
    ServiceLocator.UIManager.OnPopupReady(this);
	}
	
	private void Update() {
		// Time till refresh 
		double timeLeft = GameState.Player.TimeUntilNextDayUTCMidnightResetInSeconds();
		if(timeLeft < 1) //1s padding to display .0 instead of .1
		{
			// Close does not return from Update, so the label is still written on this frame.
			Close();
		}

    string timeString = Util.FormatTime(timeLeft, true, true);
    RefreshInfoLabel.text = JB.LocWithParams("blackmarket_items_refresh_in", Hash.Create("refreshTime", timeString));
	}
	
	void RefreshContent(List<RollReward> offers) {
		// Must come first, because the coroutine reads IndexToOfferElementDict in its first step,
		// which runs synchronously inside StartCoroutine.
		ServiceLocator.BlackMarketManager.UpdateIndexToOfferElementDict(offers);
    StartCoroutine(SetupItemsGrid());
    UpdateResourceLabels();
		RefreshCurrencyLabel.text = ServiceLocator.BlackMarketManager.GetCurrentRefreshCost().ToString("N0");
	}
  
  private void UpdateResourceLabels() {
    double archonValue = GameState.Player.GetResourceValue("e_resource_upgradematerials");
    double goldValue = GameState.Player.GetResourceValue("e_resource_coin");
    double hcValue = GameState.Player.GetResourceValue("e_resource_premium");
    
    ResourceArchonLabel.text = archonValue.ToString("N0");
    ResourceGoldLabel.text = goldValue.ToString("N0");
    ResourceHCLabel.text = hcValue.ToString("N0");
    
		// Each bar shows the fill fraction, e.g. 750 of a 1000 capacity gives 0.75; premium
		// currency has a label but no bar.
		ArchonBar.value = (float)(archonValue / GameState.Player.GetResourceCapacity("e_resource_upgradematerials"));
		CoinBar.value = (float)(goldValue / GameState.Player.GetResourceCapacity("e_resource_coin"));
  }

	void ClearItemsGrid() {
		List<Transform> childList = ItemsGrid.GetChildList();
		for(int i = 0; i < childList.Count; ++i)
		{
			// Unity's Destroy takes effect at the end of the frame, so the children remain in the
			// grid until then.
			Destroy(childList[i].gameObject);
		}
	}
  
  private IEnumerator SetupItemsGrid() {
    ScrollView.ResetPosition();
    ItemsRoot.SetActive(false);
    
    // Replaced on each rebuild; the previous cards are destroyed by ClearItemsGrid before a
    // refresh.
    items = new List<GameObject>();
    foreach(var offer in ServiceLocator.BlackMarketManager.IndexToOfferElementDict) {
      GameObject item = CreateItemCard(offer.Key, offer.Value);
      items.Add(item);
    }
    
    ItemsRoot.SetActive(true);
    yield return new WaitForEndOfFrame();
    ScrollView.ResetPosition();
  }
  
  private GameObject CreateItemCard(string offersDictKey, OfferElement element)
  {
    GameObject itemPrefab = ServiceLocator.ResourceCache.FetchPrefabFromDisk("BlackMarketItem");
    BlackMarketItem itemCard = itemPrefab.GetComponent<BlackMarketItem>();
    RollReward offer = element.offer;
    string itemEtID = offer.Key;
    int quantity = offer.Quantity;
    string costName = offer.OfferCost.CounterName;
    double costValue = offer.OfferCost.Value;
    // The gear badge appears only when the player can use the gear and currently holds none of it.
    bool useGear = GameState.Player.CanUseGear(itemEtID) && GameState.Player.GetResourceValue(itemEtID) == 0;
    bool useGearPiece = GameState.Player.CanUseCraftable(itemEtID);
    
    // Check if the user has already bought this item
    element.bought = ServiceLocator.BlackMarketManager.IsInNowUTCPurchaseHistory(Convert.ToInt32(offersDictKey));
    
    GameObject etGO = ServiceLocator.EntityTemplates.getEntityTemplateByName(itemEtID);
    if (etGO != null) {
      if (etGO.GetComponent<StatisticsComponent>() != null) {
        int evolveLevel = offer.Evolve;
        int gearLevel = offer.Promote;
        // Hero cards take their stars and border from the offer's Evolve and Promote values.
        itemCard.InitHero(this, offersDictKey, etGO, quantity, costName, costValue, evolveLevel, gearLevel, featured: false, bought_: element.bought);
        
      } else {
        itemCard.InitResource(this, offersDictKey, etGO, quantity, costName, costValue, useGear, useGearPiece, featured: false, bought_: element.bought);

      }
    }

    // Lets a drag on the card scroll the popup's scroll view.
    itemPrefab.AddComponent<UIDragScrollView>();
    itemPrefab.GetComponent<UIDragScrollView>().scrollView = ScrollView;

    ItemsGrid.AddChild(itemCard.transform);
    itemCard.transform.localScale = Vector3.one;
    return itemPrefab;
  }
  
  public void AttemptBuyItem(string offerIndex, string itemEtID, string costResourceName, double itemCost) {
    
    // Offer keys must be numeric strings, because Convert.ToInt32 throws a FormatException on
    // anything else.
    if(ServiceLocator.BlackMarketManager.IsInNowUTCPurchaseHistory(Convert.ToInt32(offerIndex)))
    {
      ServiceLocator.UIManager.ShowFlyupText(JB.Loc("blackmarket_already_bought"), FlyupTextBehavior.ERROR);
      return;
    }

    // Only premium costs at or above ShopConfirmAmount ask for confirmation; with a threshold of
    // 100, a cost of 150 premium opens the popup, 50 buys at once, and other currencies never
    // confirm.
    if(costResourceName == "e_resource_premium" && itemCost >= MasterTuningComponent.Instance.ShopConfirmAmount) {
      ShowConfirmPremiumSpendPopup(offerIndex, itemEtID, itemCost);
    }else {
      OnPurchaseConfirm(offerIndex, costResourceName, itemCost);
    }
  }
	
	/// <summary>
	/// The flag is set before branching; the confirm path clears it as soon as the dialog is shown,
	/// while the direct path keeps it until the server answers or validation fails.
	/// </summary>
	void RefreshButtonClicked() {
		if(loadingNewOffers)
			return;

		loadingNewOffers = true;
    double refreshCost = ServiceLocator.BlackMarketManager.GetCurrentRefreshCost();
    if(refreshCost >= MasterTuningComponent.Instance.ShopConfirmAmount) {
      // Convert.ToInt32 rounds the refresh cost to the nearest integer before the dialog shows it.
      ShowConfirmRefreshPopup(Convert.ToInt32(refreshCost));
    } else {
      OnRefreshPurchaseConfirm();
    }
	}
	
	// Response callback from server.
	private void OnRefreshOffers(BaseTransaction txn)
	{
		// The flag is cleared and the grid rebuilt only once the waiting screen has finished
		// closing.
		WaitingScreen.CloseScreen(() => {
			loadingNewOffers = false;
			ItemsRoot.GetComponent<UIPanel>().depth = 9;
			RefreshBlackMarketTransaction shopTxn = txn as RefreshBlackMarketTransaction;
			RefreshContent(shopTxn.offers);
		});
	}

  private void ShowConfirmPremiumSpendPopup(string offerIndex, string itemEtID, double itemCost) {
    double availResourceCount = GameState.Player.GetResourceValue("e_resource_premium");
    // Affordability is checked locally first; a shortfall goes straight to the out-of-resource
    // flow without a confirmation.
    if(availResourceCount >= itemCost) {
      string title = JB.Loc("blackmarket_confirm_buy_item_title");
      string itemName = ServiceLocator.BlackMarketManager.LocalizedOfferName(itemEtID);
      string body = JB.LocWithParams("shop_confirm_body", Hash.Create("item", itemName));
      // The callback binds OnPurchaseConfirm by name on this component, with the offer key as its
      // first parameter value.
      EventDelegate callback = new EventDelegate();
      callback.target = this;
      callback.methodName = "OnPurchaseConfirm";
      callback.parameters[0].value = offerIndex;
      OneButtonPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup", true, false);
      popup.SetupBuy(title, body, itemCost.ToString("N0"), callback, "e_resource_premium");
    } else {
      ShowOutOfResourcePopup("e_resource_premium", Convert.ToInt32(itemCost));
    }
  }
  
  private void OnPurchaseConfirm(string offerIndex, string costResourceName, double itemCost)
  {
    // A null result means the purchase failed, and it is reported as missing resources.
    RollReward offer = ServiceLocator.BlackMarketManager.BuyItem(offerIndex);
    if(offer != null)
    {
      // Relies on the offer key matching the card's position in items.
      GameObject item = items[Convert.ToInt32(offerIndex)];
      BlackMarketItem itemCard = item.GetComponent<BlackMarketItem>();
      itemCard.SetBought();
      UpdateResourceLabels();
    }
    else
    {
      // Convert.ToInt32 rounds a fractional cost to the nearest integer, with halves going to the
      // even neighbour.
      ShowOutOfResourcePopup(costResourceName, Convert.ToInt32(itemCost));
    }
  }
  
  private void ShowConfirmRefreshPopup(int refreshCost) {
    double availResourceCount = GameState.Player.GetResourceValue("e_resource_premium");
    if(availResourceCount >= refreshCost)
    {
      string title = JB.Loc("blackmarket_confirm_refresh_title");
      string body = JB.Loc("blackmarket_confirm_refresh");
      EventDelegate callback = new EventDelegate(this, "OnRefreshPurchaseConfirm");
      OneButtonPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup", true, false);
      popup.SetupBuy(title, body, refreshCost.ToString("N0"), callback, "e_resource_premium");
    }
    else
    {
      ShowOutOfResourcePopup("e_resource_premium", refreshCost);
    }
    // Cleared as soon as the dialog opens, not when the player answers it.
    loadingNewOffers = false;
  }
  
  private void OnRefreshPurchaseConfirm() {
		if(ServiceLocator.BlackMarketManager.ValidateRefreshAttempt())
		{
			// The waiting screen covers the emptied grid until OnRefreshOffers rebuilds it.
			WaitingScreen.OpenScreen(JB.Loc("loading"));
			
			// The counter is raised and the grid cleared before the server replies.
			ServiceLocator.BlackMarketManager.IncrementRefreshCounter();
			ClearItemsGrid();
			RefreshBlackMarketTransaction txn = new RefreshBlackMarketTransaction();
			txn.SuccessCallback = OnRefreshOffers;
			txn.queue();
		}
		else
		{
			OutOfPremiumPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<OutOfPremiumPopup>("OutOfPremiumPopup");
			popup.Setup(JB.Loc("oor_pop_header"), JB.Loc("oor_pop_body"), JB.Loc("oor_pop_button"));
			loadingNewOffers = false;
		}
  }
  
	private void ShowOutOfResourcePopup(string costResourceName, int itemCost) {
		Dictionary<string, int> deltas = new Dictionary<string, int>();
		// The delta holds the full cost, not only the shortfall.
		deltas.Add(costResourceName, itemCost);
		
		EventDelegate refillCallback = new EventDelegate();
		refillCallback.target = this;
		// The refill callback is bound by name, with the cost resource as its argument.
		refillCallback.methodName = "UpdateResourceLabelsForRefill";
		refillCallback.parameters[0].value = costResourceName;
		ServiceLocator.UIManager.ShowOutOfResource(deltas, "blackmarket", null, refillCallback, null);
	}
  
  private void UpdateResourceLabelsForRefill(string costResourceName) {
    // Only upgrade materials and coin play a sound and pulse their label; every resource then gets
    // fresh labels.
    if(costResourceName == "e_resource_upgradematerials")
    {
      ServiceLocator.SoundManager.PlayClip("GM_UI_Collect_Mine_01");
			TweenUtil.Pulse(ResourceArchonLabel.gameObject, 1.2f, 0.25f);
		}
    else if(costResourceName == "e_resource_coin")
    {
      ServiceLocator.SoundManager.PlayClip("GM_UI_Collect_Coins_02");
			TweenUtil.Pulse(ResourceGoldLabel.gameObject, 1.2f, 0.25f);
    }
    UpdateResourceLabels();
  }
}
