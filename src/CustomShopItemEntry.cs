/*
 * Fills a shop entry from an entity template: it copies text from sic, tints the background, loads
 * a chest visual through a CustomChest on the same GameObject, and places the purchase cost's
 * resource icon beside the buy button. It also keeps the template's timed-content end time, and
 * Update rewrites ErrorTimerTxt with a countdown every frame. Confirming opens a one-button popup
 * that calls OnPurchaseConfirmed by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CustomShopItemEntry : SimpleShopItemEntry
{
    public GameObject CostIconRoot;

    /// <summary>
    /// End time in seconds. Update compares it with the projected server time in milliseconds
    /// divided by 1000, so a value of 0 leaves the countdown text empty.
    /// </summary>
    protected double endTime = 0;

    protected override int openItemAnimKey
    {
        get
        {
            return 3;
        }
    }

    public override void Init(string entityId, IShopPopup caller)
    {
        base.Init(entityId, caller);

        GameObject go = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityId);

        // Reset on each Init so that a reused entry does not keep the previous template's end
        // time.
        endTime = 0;
        if (go.HasComponent<TimedContentComponent>())
        {
            endTime = go.GetComponent<TimedContentComponent>().EndTime;
        }

        ItemName.text = sic.Title;
        ItemDescription.text = sic.ShortDescription;
        TooltipText.text = sic.LongDescription;
        Background.color = Util.HexToColor(sic.BackgroundColor);

        // Reuses an existing CustomChest so that calling Init again does not stack a second
        // component.
        CustomChest customChest = gameObject.GetComponent<CustomChest>();
        if (customChest == null)
        {
            customChest = gameObject.AddComponent<CustomChest>();
        }
        customChest.DefaultContainer = IconContainer;
        customChest.Init(sic, OnChestLoaded);

        //Initialize costs
        string defaultPriceType = "e_resource_premium";
        // The loop below keeps the last key it enumerates. With no costs the price type stays at
        // the "e_resource_premium" default.
        Dictionary<string, int> costs = go.GetComponent<ShopComponent>().ShopRequirements.GetConsumeAmounts("Purchase", null);
        foreach (KeyValuePair<string, int> cost in costs)
        {
            defaultPriceType = cost.Key;
        }
        GameObject costGo = ServiceLocator.EntityTemplates.getEntityTemplateByName(defaultPriceType);
        AssetComponent ac = costGo.GetComponent<AssetComponent>();

        ServiceLocator.ResourceCache.Create(ac.Icon, CostIconRoot, (GameObject go2) =>
        {
            CostIconRoot.AddChild(go2);
            // Puts the icon one depth above the buy button so it draws on top; for example, a
            // button at depth 5 gives an icon at depth 6.
            go2.GetComponent<UIWidget>().depth = BuyButton.gameObject.GetComponent<UIWidget>().depth + 1;
            go2.transform.localPosition = Vector3.zero;
            go2.transform.localScale = Vector3.one;
        });
    }

    protected void OnChestLoaded()
    {
        CustomChest customChest = this.gameObject.GetComponent<CustomChest>();
        customChest.SetDepth(1);
    }

    /// <summary>
    /// This is the default state, when setup and waiting for an Open Item Action
    /// </summary>
    protected override void SetDefaultState()
    {
        base.SetDefaultState();

        GameObject go = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityId);
        sic = go.GetComponent<ShopItemConfigurationComponent>();
        if (ErrorTimerTxt != null && sic.ShowTimer)
        {
            ErrorTimerTxt.gameObject.SetActive(true);
            ErrorTimerTxt.text = string.Empty;
        }
    }


    private void Update()
    {
        // Example: an endTime of 1000 and a server time of 999500 ms gives 999.5 s, so 0.5 seconds
        // are left.
        double secondsLeft = endTime - ((double)ServiceLocator.time.projectedServerTimeInMilliseconds / 1000);
        if (secondsLeft > 0.0)
        {
            ErrorTimerTxt.text = JB.LocWithParams("event_ends_in", Hash.Create("time", Util.FormatTime(secondsLeft, true)));
        }
        else
        {
            ErrorTimerTxt.text = string.Empty;
        }
    }

    // Triggers a confirm popup
    public override void ShowConfirmPopup()
    {
        string title = sic.Title;
        string desc = JB.LocWithParams("shop_confirm_body", Hash.Create("item", sic.Title));
        EventDelegate ed = new EventDelegate();
        ed.target = this;
        // The handler is resolved by name when the delegate runs, so renaming OnPurchaseConfirmed
        // breaks the link without a compile error.
        ed.methodName = "OnPurchaseConfirmed";

        OneButtonPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup", true);
        // The cost uses N0 formatting, so 1500 shows as "1,500" under a culture that groups digits
        // with commas.
        popup.SetupBuy(title, desc, ServiceLocator.ShopManager.GetPurchaseCost(sc.GetEntityTemplateId()).ToString("N0"), ed, "e_resource_premium");
    }
}
