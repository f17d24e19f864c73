/*
 * Drives one in-app purchase row in the shop. Init takes its text from JB.Loc keys built from the
 * template id, then swaps in the matching entry from the live purchase list so the banner, price
 * and icon reflect it. LockItemsAndChildren and UnLockItemsAndChildren gray out or restore the
 * child widgets, and isLocked makes repeated calls no-ops. OnStartPurchase begins a purchase only
 * while the buy button is enabled, and its OnPurchaseResults callback records the outcome and, on
 * success, grants the contents and redraws the shop. Tooltip visibility is tracked in IsVisible
 * and coordinated through the owning ShopPopup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IapShopItemEntry : MonoBehaviour, IShopItemEntry, IEventsInterceptor
{
    public UISprite Background;
    public GameObject IconContainer;
    public UILabel ItemName;
    public UILabel ItemDescription;
    public GameObject LineItem1IconContainer;
    public UILabel LineItem1Text;
    public GameObject LineItem2IconContainer;
    public UILabel LineItem2Text;
    public UIButton BuyButton;
    public GameObject Tooltip;
    public UILabel TooltipText;
    public UIButton InfoButton;

    protected string entityTemplateId;
    protected ShopPopup shop;
    /// <summary>
    /// True between a lock and the next unlock. Each method returns early when the state already
    /// matches.
    /// </summary>
    protected bool isLocked;

    public GameObject BannerGO;
    public UILabel BannerLabel;

    [NonSerialized]
    public bool IsVisible = false;

    public virtual void Init(string entityId, IShopPopup caller)
    {
        entityTemplateId = entityId;
        // The cast throws if the caller is not a ShopPopup.
        shop = (ShopPopup)caller;
        InitTooltip();
        if (TooltipText != null)
        {
            TooltipText.text = JB.Loc(entityId + "_tooltip");
        }
        ItemName.text = JB.Loc(entityTemplateId + "_title");
        ItemDescription.text = JB.Loc(entityTemplateId + "_desc");
        
        GameObject go = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
        if (go != null && go.HasComponent<InAppPurchaseComponent>())
        {
            InAppPurchaseComponent iapc = go.GetComponent<InAppPurchaseComponent>();
            List<InAppPurchaseComponent> availableIAPs = ServiceLocator.IAP.GetAvailablePurchases();
            // Matches on SkuName. If nothing matches, the template's own component stays in use
            // for the banner, price and icon.
            foreach (InAppPurchaseComponent availableIAP in availableIAPs)
            {
                if (availableIAP.SkuName == iapc.SkuName)
                {
                    iapc = availableIAP;
                    break;
                }
            }
           
            // Hook up banner
            if(!string.IsNullOrEmpty(iapc.BannerLoc))
            {
                BannerGO.SetActive(true);
                BannerLabel.text = JB.Loc(iapc.BannerLoc);
            }
            else
            {
                BannerGO.SetActive(false);
            }

            LineItem1Text.text = iapc.FormattedPrice;

            ServiceLocator.ResourceCache.Create(iapc.IconName, IconContainer, (GameObject obj) =>
            {
                if (obj != null)
                {
                    IconContainer.AddChild(obj);
                    obj.transform.localPosition = Vector3.zero;
                    obj.transform.localScale = Vector3.one;
                    // Gives the icon the same depth as the price label.
                    obj.GetComponent<UIWidget>().depth = LineItem1Text.depth;
                }
            }, false);
        }
    }

    public void LockItemsAndChildren(GameObject go)
    {
        if (isLocked)
        {
            return;
        }
        isLocked = true;
        UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>();
        foreach(UIWidget widget in widgets)
        {
            //skip the labels, because sometimes they contain emojis, that don't handle grayscale very well
            if (widget.GetType() == typeof(UILabel) || widget.gameObject.name == "InfoButton")
            {
                continue;
            }
            bool state = widget.gameObject.activeSelf;
            try
            {
                widget.Grayscale();
            }
            catch (Exception)
            {
                // If Grayscale throws, the widget's active state from just before the call is
                // restored.
                widget.gameObject.SetActive(state);
            }
        }

        // Disabling the button also stops OnStartPurchase, which checks isEnabled.
        BuyButton.isEnabled = false;
        if (LineItem1IconContainer != null)
        {
            // Both lock and unlock leave this container active.
            LineItem1IconContainer.SetActive(true);
        }
    }

    public void UnLockItemsAndChildren(GameObject go)
    {
        if (!isLocked)
        {
            return;
        }
        isLocked = false;
        
        UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>();
        foreach (UIWidget widget in widgets)
        {
            //skip the labels, because sometimes they contain emojis, that don't handle grayscale very well
            if (widget.GetType() == typeof(UILabel) || widget.gameObject.name == "InfoButton")
            {
                continue;
            }
            bool state = widget.gameObject.activeSelf;
            try
            {
                widget.DoColor();
            }
            catch (Exception)
            {
                widget.gameObject.SetActive(state);
            }
        }

        BuyButton.isEnabled = true;
        if (LineItem1IconContainer != null)
        {
            LineItem1IconContainer.SetActive(true);
        }
    }

    public void InitTooltip()
    {
        if (this.Tooltip == null)
        {
            return;
        }

        IsVisible = false;
        // Unlike HideTooltip, this fades out even when IsVisible is already false, which forces a
        // known hidden state at setup.
        TweenUtil.FadeOut(this.Tooltip, 0f, 0f);
    }
    public void HideTooltip()
    {
        if (this.Tooltip == null)
        {
            return;
        }

        if (IsVisible)
        {
            IsVisible = false;
            TweenUtil.FadeOut(this.Tooltip, 0f, 0f);
        }
    }

    public virtual void ShowTooltip()
    {
        // Hides every tooltip in the shop first, so at most one tooltip opened this way stays
        // visible.
        HideTooltips();
        if (this.Tooltip == null)
        {
            return;
        }

        if (!IsVisible)
        {
            IsVisible = true;
            TweenUtil.FadeIn(this.Tooltip, .25f, 0f);
        }
    }

    public virtual void HideTooltips()
    {
        shop.HideTooltips();
    }

    public virtual void OnTooltip()
    {
        shop.HideTooltips();
        // The toggle only acts when an InfoButton is assigned.
        if (InfoButton != null)
        {
            if (IsVisible)
            {
                HideTooltip();
            }
            else
            {
                ShowTooltip();
            }
        }
    }


    public virtual void OnStartPurchase(bool skipConfirm = false)
    {
        HideTooltips();
        if (BuyButton.isEnabled == true) // Only begin purchase if button is enabled (this prevents accidental purchases on locked items).
        {
            GameObject go = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
            InAppPurchaseComponent iapc = go.GetComponent<InAppPurchaseComponent>();
            // The stat records the template id, the shop's source fields and DefaultMSRP as text.
            // The same fields are reused for the complete, cancel and fail counts.
            ServiceLocator.Stats.Count("ui", "iap_start", entityTemplateId, shop.source, shop.sourceId, iapc.DefaultMSRP.ToString());
            ServiceLocator.IAP.BeginPurchase(iapc, shop.source, shop.sourceId, OnPurchaseResults, null, null);
        }
    }

    public virtual void OnPurchaseResults(IPurchaseResult result)
    {
        GameObject go = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
        // Reads the template's component again rather than the store-matched one from Init, so the
        // stats use the template's DefaultMSRP.
        InAppPurchaseComponent iapc = go.GetComponent<InAppPurchaseComponent>();

        GameLog.warn("purchaseCallback"); 

        // There are three outcomes: success, cancelled, and anything else counted as a failure.
        if (result.Successful)
        {
            ServiceLocator.SoundManager.PlayClip("GM_purchase_gems_02");
            ServiceLocator.SoundManager.PlayClip("GM_collect_generic_item_01");
            ServiceLocator.Stats.Count("ui", "iap_complete", entityTemplateId, shop.source, shop.sourceId, iapc.DefaultMSRP.ToString());

            GameLog.warn("purchaseCallback Successful"); 

            if (go != null && go.HasComponent<InAppPurchaseComponent>())
            {
                //Use the trigger system to grant it the IAP Contents
                ServiceLocator.TriggerManager.TriggerAction(entityTemplateId, iapc.Contents, null, true);
            }

            // The premium flyup appears only when the bundle includes a positive amount.
            if (iapc.PremiumCurrencyAmount > 0)
            {
                ServiceLocator.UIManager.ShowResourceFlyup("e_resource_premium", iapc.PremiumCurrencyAmount);
            }
            // Redraws only after a successful purchase; cancelled and failed purchases leave the
            // tab as it is.
            shop.RedrawCurrentTab();
        }
        else if (result.Cancelled)
        {
            ServiceLocator.Stats.Count("ui", "iap_cancel", entityTemplateId, shop.source, shop.sourceId, iapc.DefaultMSRP.ToString());
        }
        else
        {
            ServiceLocator.Stats.Count("ui", "iap_fail", entityTemplateId, shop.source, shop.sourceId, iapc.DefaultMSRP.ToString());
        }
    }
}
