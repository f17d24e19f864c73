/*
 * Drives a limited-time offer row. Init reads the template's LimitedTimeOfferComponent, fills the
 * title and price, shows the usual price when there is one, starts the ticker and adds one
 * LTOShopLineItem per bundled item. UpdateTicker reschedules itself every second and removes the
 * row once the offer can no longer be bought. Purchasing goes through LtoManager, and the
 * completion handler shows staggered flyups for the contents.
 */
using System;
using UnityEngine;

public class LtoShopItemEntry : MonoBehaviour, IShopItemEntry
{
	public UILabel TitleLabel;
	public UILabel TimeLeftLabel;
    public UILabel PriceLabel;
    public UILabel UsuallyPriceLabel;
    public GameObject UsuallyPriceContainerGO;

    protected LimitedTimeOfferComponent Offer;
    public UIGrid ScrollPanel;
    public GameObject ScrollRoot;

    protected IShopPopup Parent;
    public void Init(string entityId, IShopPopup caller)
	{
        Offer = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityId).GetComponent<LimitedTimeOfferComponent>();

        Parent = caller;
        TitleLabel.text = Offer.LtoTitle;
        PriceLabel.text = Offer.IAP.FormattedPrice;

        InAppPurchaseComponent usualIAP = Offer.UsualIAP;

        // With no usual price, its container is hidden and the price label is moved to a different
        // x offset.
        if (usualIAP != null)
        {
            UsuallyPriceLabel.text = usualIAP.FormattedPrice;
            PriceLabel.gameObject.transform.setLocalX(53);
        }
        else
        {
            UsuallyPriceContainerGO.SetActive(false);
            PriceLabel.gameObject.transform.setLocalX(5);
        }

        UpdateTicker();

        foreach (LimitedTimeOfferComponent.LTOBundledItem item in Offer.Contents)
        {
            GameObject go = ServiceLocator.ResourceCache.FetchPrefabFromDisk("LTOShopLineItem");
            go.GetComponent<LTOShopDetailsItem>().Setup(item);
            ScrollPanel.AddChild(go.transform);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
        }
    }

    public void UpdateTicker() 
    {
        // Unity's overloaded == reports destroyed objects as null, so the scheduled call stops
        // here once the row is gone.
        if (this == null) 
        {
            return;
        }

        string timeLabel = Offer.TimeLeftLabel;
        // Only an exact empty string hides the label.
        if (timeLabel != string.Empty)
        {
            TimeLeftLabel.gameObject.SetActive(true);
            TimeLeftLabel.text = JB.LocWithParams("time_left_label", Hash.Create("formattedTime", timeLabel));
        }
        else 
        {
            TimeLeftLabel.gameObject.SetActive(false);
        }

        // The next tick is scheduled before the validity check. After Destroy the pending call
        // still runs one second later and exits at the null guard.
        ServiceLocator.CoroutineEngine.SetTimeout(1f, UpdateTicker);
        

        // Validate our offer data and kill off this element if we need to see a new one. 
        if (!Offer.CanBePurchased) 
        {
            UnityEngine.Object.Destroy(this.gameObject);
            Parent.RedrawCurrentTab();
        }
    }

    public void OnStartPurchase(bool skipConfirm = false)
    {
        ServiceLocator.LtoManager.BeginPurchaseLTO(Offer, "lto", Offer.GetEntityTemplateId(), OnLtoPurchaseCompleted);
    }

    public void OnLtoPurchaseCompleted()
    {
        ServiceLocator.SoundManager.PlayClip("GM_purchase_gems_02");

        float delay = 0;
        //Show a flyup for each item in the purchase categorized by templateId
        foreach (LimitedTimeOfferComponent.LTOBundledItem item in Offer.Contents)
        {
            string dataName = item.EntityTemplateId;
            double amt = Convert.ToDouble(item.Quantity);
            // Uses N0 formatting, so a quantity of 2500 shows as "2,500" under a culture that
            // groups with commas.
            string resStr = JB.LocWithParams("inbox_defer", Hash.Create("item", amt.ToString("N0")));
            
            //premium
            if (dataName == "e_resource_premium")
            {
                // Only the premium and builders resources are granted here; the other types only
                // get flyup text.
                GameState.Player.GrantResource(dataName, amt);
                ServiceLocator.UIManager.ShowFlyupTextForResource("+" + amt.ToString("N0"), new Color(1,1,1), dataName, delay);
            }
            //build coins
            else if (dataName == "e_resource_builders")
            {
                GameState.Player.GrantResource(dataName, amt);
                ServiceLocator.UIManager.ShowFlyupTextForResource("+" + amt.ToString("N0"), new Color(1, 1, 1), dataName, delay);
            }
            else if (dataName == "e_resource_coin")
            {
                ServiceLocator.UIManager.ShowFlyupTextForResource(resStr, new Color(1.0f,0.9098039f,0.1764706f), dataName, delay);
            }
            else if (dataName == "e_resource_food")
            {
                ServiceLocator.UIManager.ShowFlyupTextForResource(resStr, new Color(0.9058824f,0.6941177f,0.0000000f), dataName, delay);
            }
            else if (dataName == "e_resource_upgradematerials")
            {
                ServiceLocator.UIManager.ShowFlyupTextForResource(resStr, new Color(0.1647059f,0.8156863f,1.0000000f), dataName, delay);
            }
            else
            {
                ServiceLocator.UIManager.ShowFlyupTextForResource(resStr, new Color(1, 1, 1), dataName, delay);
            }
        // Staggers the flyups by 0.3 seconds per item: 0, 0.3, 0.6 for three items.
        delay += 0.3f;
        }

        Parent.RedrawCurrentTab();
    }

    /// <summary>
    /// Intentionally empty; completion for offers arrives through OnLtoPurchaseCompleted.
    /// </summary>
    public void OnPurchaseResults(IPurchaseResult result)
    {

    }
}
