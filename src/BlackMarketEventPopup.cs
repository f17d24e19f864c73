/*
 * Shows a time-limited event shop and lets the player buy its items. Init stores the event id,
 * item list and resource ids, starts a coroutine that builds one card per collection item, and
 * fills the resource counters. Update asks the event manager every frame for the remaining time,
 * writes it into the info label and closes the popup once less than a second is left. Each card
 * calls back into AttemptBuyItem, which checks the item's purchase limit, asks the event manager
 * to buy, then refreshes the counters and that card.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BlackMarketEventPopup : PopupBehavior, IBlackMarketEventItem {
  
  public UILabel EventInfoLabel;
  public GameObject InfoToolTip;
  public UIScrollView ScrollView;
  public GameObject ItemsRoot;
  public UIGrid ItemsGrid;
  public UIGrid EventResourceGrid;

  public GameObject[] EventResourceGOs;
  public UILabel[] EventResourceLabels;
  public UISprite[] EventResourceImages;
  
  private string eventEtID;
  private BlackMarketEventCollectionItem[] collectionItems;
  private GameObject[] collectionItemGOs;
  private string[] eventResourceItems;

  /// <summary>
  /// The data is stored and the UI built only when all three arguments are non-null; OnPopupReady
  /// is reported in every case, so the popup opens even with null data.
  /// </summary>
  public void Init(string eventEtID_, BlackMarketEventCollectionItem[] collectionItems_, string[] eventResourceItems_) {
    if (eventEtID_ != null && collectionItems_ != null && eventResourceItems_ != null) {
      eventEtID = eventEtID_;
      collectionItems = collectionItems_;
      eventResourceItems = eventResourceItems_;
      // The grid build is a coroutine and finishes a frame later, while RefreshUI fills the
      // counters at once.
      StartCoroutine(SetupItemsGrid());
      RefreshUI();
    }
    ServiceLocator.UIManager.OnPopupReady(this);
  }

  private void Update() 
  {
    double timeLeft = ServiceLocator.BlackMarketEventManager.TimeUntilEventEnds(eventEtID);
    if(timeLeft < 1) //1s padding to display .0 instead of .1
    {
      // Close does not return from Update, so the label below is still written on this frame.
      Close();
    }

    string timeString = Util.FormatTime(timeLeft, true, true);
    EventInfoLabel.text = JB.LocWithParams("blackmarketevent_items_will_leave", Hash.Create("leaveTime", timeString));

  }
  
  public void RefreshUI()
  {
    EventResourceGrid.Reposition();
    // Slot i shows eventResourceItems[i]; with three resources and two slots, slots 0 and 1 are
    // filled, then a warning is logged and the loop stops.
    for(int i =0; i < eventResourceItems.Length; ++i)
    {
      if(EventResourceGOs.Length <= i)
      {
        GameLog.warn("More event resources than available UI elements to support");
        break;
      }
      
      string eventResource = eventResourceItems[i];
      // Clears the placeholder sprite so only the loaded icon child is visible.
      EventResourceImages[i].spriteName = string.Empty;
      
      // The icon loads asynchronously and is attached as a child of the slot's image when it
      // arrives.
      LoadResourceIcon(EventResourceImages[i].gameObject, eventResource);
      // "N0" gives thousands separators and no decimals, so 12345.6 shows as "12,346".
      EventResourceLabels[i].text = GameState.Player.GetResourceValue(eventResource).ToString("N0");
      EventResourceGOs[i].SetActive(true);
    }

    // Repositioned again after the slots are activated, so the layout includes them.
    EventResourceGrid.Reposition();
  }
  
  private void LoadResourceIcon(GameObject parent, string resourceEtID)
  {
    GameObject etGO = ServiceLocator.EntityTemplates.getEntityTemplateByName(resourceEtID);
    AssetComponent assetComp = etGO.GetComponent<AssetComponent>();
    ServiceLocator.ResourceCache.Create(assetComp.Icon, parent, delegate(GameObject icon) {
                                                                  parent.AddChild(icon);
                                                                  icon.transform.localPosition = Vector3.zero;
                                                                  icon.transform.localScale = Vector3.one;
                                                                  // The icon is drawn one depth above its parent
                                                                  // widget so it renders on top of it.
                                                                  icon.GetComponent<UIWidget>().depth = (parent.GetComponent<UIWidget>().depth + 1);
                                                                });
  }

  
  private IEnumerator SetupItemsGrid() {
    // The position is reset here and again after a frame, once the new cards have been laid out.
    ScrollView.ResetPosition();
    // ItemsRoot stays inactive while cards are added and is switched back on before waiting for
    // the end of the frame.
    ItemsRoot.SetActive(false);
    collectionItemGOs = new GameObject[collectionItems.Length];
    for(int itemIndex = 0; itemIndex < collectionItems.Length; ++itemIndex)
    {
      GameObject item = CreateItemCard(itemIndex, collectionItems[itemIndex]);
      collectionItemGOs[itemIndex] = item;
    }

    ItemsRoot.SetActive(true);
    yield return new WaitForEndOfFrame();
    ScrollView.ResetPosition();
  }
  
  private GameObject CreateItemCard(int itemIndex, BlackMarketEventCollectionItem collectionItem)
  {
    // The fetched object is used directly as the card and parented under the grid, so each call
    // adds a new card.
    GameObject itemPrefab = ServiceLocator.ResourceCache.FetchPrefabFromDisk("BlackMarketEventItem");
		BlackMarketEventItem itemCard = itemPrefab.GetComponent<BlackMarketEventItem>();
    string itemEtID = collectionItem.EntityTemplateId;
    // The limit state is read once at build time; AttemptBuyItem later marks the card with
    // SetBought.
    bool limitReached = ServiceLocator.BlackMarketEventManager.LimitReached(eventEtID, itemIndex);
    
    GameObject etGO = ServiceLocator.EntityTemplates.getEntityTemplateByName(itemEtID);
    if (etGO != null) {
      // A StatisticsComponent marks a hero template; any other template is set up as a resource.
      // If no template is found, the card is still added, but uninitialised.
      if (etGO.GetComponent<StatisticsComponent>() != null) {
        itemCard.InitHero(eventEtID, this, etGO, itemIndex, collectionItem, limitReached);

      } else {
        itemCard.InitResource(eventEtID, this, etGO, itemIndex, collectionItem, limitReached);
      }
    }

    // Lets a drag on the card scroll the popup's scroll view.
    itemPrefab.AddComponent<UIDragScrollView>();
    itemPrefab.GetComponent<UIDragScrollView>().scrollView = ScrollView;

    ItemsGrid.AddChild(itemCard.transform);
    itemCard.transform.localScale = Vector3.one;
    return itemPrefab;
  }
  
  /// <summary>
  /// Only itemCard and itemIndex are used; the manager identifies the purchase by event id and
  /// index.
  /// </summary>
  public void AttemptBuyItem(BlackMarketEventItem itemCard, int itemIndex, string itemEtID, double itemQuantity, RequirementSet purchaseRequirements) {
    
    // A capped item shows an error and no purchase is attempted.
    if(ServiceLocator.BlackMarketEventManager.LimitReached(eventEtID, itemIndex))
    {
      ServiceLocator.UIManager.ShowFlyupText(JB.Loc("blackmarketevent_limit_reached"), FlyupTextBehavior.ERROR);
      return;
    }

    // Any false result from BuyItem is reported as not enough resources.
    if(ServiceLocator.BlackMarketEventManager.BuyItem(eventEtID, itemIndex))
    {
      RefreshUI();
      itemCard.UpdateLimitLabel();
      // The limit is checked again after buying; with a limit of 1, the first purchase reaches it
      // and the card shows as bought.
      if(ServiceLocator.BlackMarketEventManager.LimitReached(eventEtID, itemIndex))
      {
        itemCard.SetBought();
      }
    }
    else
    {
      ServiceLocator.UIManager.ShowFlyupText(JB.Loc("blackmarketevent_not_enough_resources"), FlyupTextBehavior.ERROR);

    }

  }

  public void ShowInfoToolTip() {
    // Activated before the fade starts, so the fade-in is visible.
    InfoToolTip.SetActive(true);
    TweenUtil.FadeIn(InfoToolTip, 0.25f, 0.0f);
  }

  public void HideInfoToolTip() {
    InfoToolTip.SetActive(false);
  }


}
