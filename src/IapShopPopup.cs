/*
 * Shows a popup that lists every available in-app purchase. Setup needs a source and source id for
 * stats, hides the bottom HUD and reports the popup ready. When the intro tween finishes, one
 * IapItem prefab per available purchase is initialized and added to the grid. Close does nothing
 * until that tween has finished, and then restores the HUD.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IapShopPopup : PopupBehavior, IShopPopup
{
    public UIGrid ScrollPanel;
    public UIPanel ScrollContainer;

    protected TownHUD HUD;

    protected bool tweenComplete;

    // Stats tracking info
    [NonSerialized]
    public string source;
    /// <summary>
    /// NonSerialized applies only to source, so sourceId is still serialized by Unity.
    /// </summary>
    public string sourceId;

    /// <summary>
    /// This function is called by the UIManager after attempting to spawn this Popup prefab
    /// </summary>
    public void Setup(TownHUD HUD, string spotlightId = "", string defaultShopCategoryId = "", object[] shopParams = null)
    {
        // For example, new object[] { "hud", "main" } passes. A null array or any length other
        // than 2 throws, and a non-string element fails the casts below.
        if (shopParams == null || shopParams.Length != 2)
        {
            throw new System.Exception("Expected source and source id");
        }

        source = (string)shopParams[0];
        sourceId = (string)shopParams[1];
        UseStandardAnimations = false;
        RefocusOnBuilding = false;
        this.HUD = HUD;
        HUD.HideBottomHUD();

        ServiceLocator.UIManager.OnPopupReady(this);
    }

    public void OnOutOfResource()
    {

    }

    public void RedrawCurrentTab()
    {
    }

    public void OnIntroTweenComplete()
    {
        tweenComplete = true;
        // The item list is built only here, so no entries exist before the intro tween completes.
        OpenTreasureTab();

        //bandaid fix for scroll jitter
        ScrollContainer.GetComponent<UIScrollView>().Press(true);
    }

    public void OpenTreasureTab()
    {
        List<InAppPurchaseComponent> availableIAPs = ServiceLocator.IAP.GetAvailablePurchases();

        ServiceLocator.Stats.Count("ui", "iap_open", string.Empty, source, sourceId, availableIAPs.Count.ToString());

        foreach (InAppPurchaseComponent iapc in availableIAPs)
        {
            GameObject go = ServiceLocator.EntityTemplates.getEntityTemplateByName(iapc.EntityTemplateId);
            GameObject newItem = ServiceLocator.ResourceCache.FetchPrefabFromDisk("IapItem");
            newItem.GetComponent<IapShopItemEntry>().Init(iapc.EntityTemplateId, this);
            // Each row is named after its template id.
            newItem.name = "Shop_" + iapc.EntityTemplateId;
            ScrollPanel.gameObject.AddChild(newItem);
            newItem.transform.localScale = Vector3.one;

        }
        // Reposition runs once, after all rows have been added.
        ScrollPanel.Reposition();
    }
    
    public override void Close()
    {
        // A close request that arrives before the intro tween finishes is ignored.
        if (tweenComplete)
        {
            HUD.ShowBottomHUD();
            HUD.EnablePremiumButton();
            base.Close();
        }
    }
}
