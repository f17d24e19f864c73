/*
 * Displays one offer card in the daily market list. InitHero and InitResource store the delegate,
 * offer key, template id, cost and bought flag. They then build either a hero chiclet or an
 * asynchronously loaded framed icon, and both finish in SetUpUI, which fills the labels, the cost
 * icon and the badges. BuyButtonPressed hands the stored key, id and cost to the delegate, which
 * decides whether the purchase goes through and calls SetBought.
 */
using UnityEngine;

public class BlackMarketItem : MonoBehaviour
{
    #region Inspector Properties
    public GameObject ItemIconRoot;
    public GameObject GearNotifIcon;
    public GameObject GearNotifPieceIcon;
    public UILabel TitleLabel;
		public UILabel QuantityLabel;
    public UILabel BuyLabel;
		public UISprite CurrencyIcon;
    public UILabel CurrencyLabel;
    public GameObject FeaturedItemRoot;
		public GameObject SoldBannerRoot;
    #endregion

    #region Non-inspector properties
    /// <summary>
    /// Receives purchase requests; it is set by either Init method, which must run before the buy
    /// button is used.
    /// </summary>
    IBlackMarketItem itemDelegate;
    /// <summary>
    /// The offer's key in the manager's offer dictionary, passed back unchanged when the player
    /// buys.
    /// </summary>
    string offersDictKey;
    string itemEtID;
    bool bought;
    string costResourceName;
    /// <summary>
    /// The price in units of costResourceName, as given at init; it is not re-read from the offer
    /// later.
    /// </summary>
    double itemCost;
    #endregion
    
    public void InitHero(IBlackMarketItem itemDelegate_, string offersDictKey_, GameObject itemEtGO, int itemQuantity, string costResourceName_, double itemCost_, int evolveLevel, int equipmentLevel, bool featured, bool bought_)
    {
      itemDelegate = itemDelegate_;
      offersDictKey = offersDictKey_;
      // The template id drives both the title lookup and the purchase request.
      itemEtID = itemEtGO.GetEntityTemplateId();
      bought = bought_;
      
      costResourceName = costResourceName_;
      itemCost = itemCost_;

      StatisticsComponent statComp = itemEtGO.GetComponent<StatisticsComponent>();
      // Only templates with a StatisticsComponent get a chiclet; otherwise a message is logged and
      // the card has no icon.
      if(statComp != null)
      {
        GameObject heroPrefab = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
        ItemIconRoot.AddChild(heroPrefab);
        heroPrefab.transform.localScale = Vector3.one;
        heroPrefab.transform.localPosition = Vector3.zero;
    
        HeroChiclet chiclet = heroPrefab.GetComponent<HeroChiclet>();
        chiclet.AtMaxLevel = false;
        chiclet.InitWithTemplate(itemEtID, true, true, true);
        chiclet.SetEvolveStars(evolveLevel);
        chiclet.SetBorder(equipmentLevel);
      }
      else
      {
        Debug.Log("Invalid hero data.");
      }
      // Hero cards always hide both gear badges; the int quantity is widened to double for
      // SetUpUI.
      SetUpUI(itemQuantity, costResourceName, itemCost, false, false, featured, bought);
    }
    
    public void InitResource(IBlackMarketItem itemDelegate_, string offersDictKey_, GameObject itemEtGO, int itemQuantity, string costResourceName_, double itemCost_, bool canUseGear, bool canUseGearPiece, bool featured, bool bought_)
    {
      itemDelegate = itemDelegate_;
      offersDictKey = offersDictKey_;
      itemEtID = itemEtGO.GetEntityTemplateId();
      bought = bought_;
      
      costResourceName = costResourceName_;
      itemCost = itemCost_;

      AssetComponent assetComp = itemEtGO.GetComponent<AssetComponent>();
      if(assetComp != null)
      {
        // The framed icon loads asynchronously, so this callback can run after SetUpUI has filled
        // the labels.
        ServiceLocator.ResourceCache.Create(assetComp.FramedIcon, ItemIconRoot, (itemIconObject) => {
          if (itemIconObject != null) {
            ItemIconRoot.AddChild(itemIconObject);
            itemIconObject.transform.localPosition = Vector3.zero;
            itemIconObject.transform.localScale = Vector3.one;
            // The root's placeholder sprite is cleared only once a real icon has arrived; if the
            // load yields null, the placeholder stays.
            ItemIconRoot.GetComponent<UISprite>().spriteName = string.Empty;
            itemIconObject.GetComponent<UIWidget>().depth = (ItemIconRoot.GetComponent<UIWidget>().depth + 1);
          }
        });
      }
      SetUpUI(itemQuantity, costResourceName, itemCost, canUseGear, canUseGearPiece, featured, bought);
    }
    
    private void SetUpUI(double itemQuantity, string costResourceName, double itemCost, bool canUseGear, bool canUseGearPiece, bool featured, bool bought)
    {
      // If the cost template or its AssetComponent is missing, the default CurrencyIcon sprite
      // stays visible.
      GameObject costEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(costResourceName);
      if (costEntityTemplate != null) {
        AssetComponent costAssetComp = costEntityTemplate.GetComponent<AssetComponent>();
        if (costAssetComp != null) {
          ServiceLocator.ResourceCache.Create(costAssetComp.Icon, CurrencyIcon.gameObject, (go) => {
            CurrencyIcon.gameObject.AddChild(go);
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            go.GetComponent<UIWidget>().depth = (CurrencyIcon.depth + 1);
            // The loaded icon sits one depth above CurrencyIcon, and the original sprite is hidden
            // so the two do not overlap.
            CurrencyIcon.enabled = false;
          });
        }
      }
      
      TitleLabel.text = ServiceLocator.BlackMarketManager.LocalizedOfferName(itemEtID);
      // The quantity is shown only above 1, e.g. 2500 shows as "x2,500"; 1 or 0 leaves the label
      // empty.
      if(itemQuantity > 1)
      {
        QuantityLabel.text = "x" + itemQuantity.ToString("N0");
      }
      else
      {
        QuantityLabel.text = string.Empty;
      }
      
      CurrencyLabel.text = itemCost.ToString("N0");
      GearNotifIcon.SetActive(canUseGear);
      GearNotifPieceIcon.SetActive(canUseGearPiece);
      FeaturedItemRoot.SetActive(featured);
			SoldBannerRoot.SetActive(bought);

    }
    
    /// <summary>
    /// Called by the delegate after a successful purchase so the card shows its sold banner.
    /// </summary>
    public void SetBought() {
			SoldBannerRoot.SetActive(true);
			bought = true;
		}
    
    public void BuyButtonPressed() {
      // Sends the values stored at init, not the offer's current state.
      itemDelegate.AttemptBuyItem(offersDictKey, itemEtID, costResourceName, itemCost);
    }

}
