/*
 * Lists statue shop items in four category tabs and turns a purchase click into placement mode on
 * the map. Setup loads the shop configuration from the store's template. After the intro animation
 * the Type0 tab is rendered, and each tab button rebuilds the grid from the matching shelf. Items
 * call back into OnShopItemClick, which checks requirements before closing the popup.
 */
using UnityEngine;

public class StatueWorkshopPopup : StoreFrontPopup {

    public TweenAlpha FooterTween;
    public ShopConfigurationComponent ShopConfig;
    public UIGrid ScrollPanel;
    public GameObject ScrollRoot;

    public override void Setup(StoreFrontComponent config) {
        base.Setup(config);
        ShopConfig = ServiceLocator.EntityTemplates.getEntityTemplateByName(config.StoreEntityTemplate).GetComponent<ShopConfigurationComponent>();
        ServiceLocator.UIManager.OnPopupReady(this);
    }

    public void IntroAnimComplete() {
        this.SetTimeout(0.1f, delegate() {                
            RenderTab("Type0");  
        });
    }

    public void OnType0Clicked() {
        RenderTab("Type0");
    }

    public void OnType1Clicked() {
        RenderTab("Type1");
    }

    public void OnType2Clicked() {
        RenderTab("Type2");
    }

    public void OnType3Clicked() {
        RenderTab("Type3");
    }

    public override void Close() {
        base.Close();
        FooterTween.PlayForward();
    }

    public void OnShopItemClick(StatueShopItem item) {
        GameObject entityAsset = ServiceLocator.EntityTemplates.getEntityTemplateByName(item.EntityTemplateId);
        ShopComponent shop = entityAsset.GetComponent<ShopComponent>();

        // check if it is visible, if not show error message
        if (shop.ShopRequirements.HasRequirements("Locked") && !shop.ShopRequirements.Check("Locked").Success) {
            ServiceLocator.UIManager.ShowFlyupText(shop.ShopRequirements.GetLocalizedMessage("Locked"), FlyupTextBehavior.ERROR, "FlyupText", 0f);
            return;
        }

        // check if it is buyable
        if (shop.ShopRequirements.Check("Purchase").Success) {
            MapScene scene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
            scene.DeselectActiveFixture(true);
            scene.EnableBuyPlacementState(item.EntityTemplateId);
            this.Close();
        } else {
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("statue_shards_required"), FlyupTextBehavior.ERROR, "FlyupText", 0f);
        }
    }

    public void RenderTab(string tabId) {
        // Old items are destroyed immediately, not at the end of the frame, so Reposition below
        // lays out only the new children.
        foreach (Transform t in ScrollPanel.GetChildList()) {
            ScrollPanel.RemoveChild(t);
            DestroyImmediate(t.gameObject);
        }
        ShelfData shelf = ShopConfig.GetShelfData(tabId);
        foreach (EntryData entry in shelf.Contents) {
            GameObject currBlockData = ServiceLocator.EntityTemplates.getEntityTemplateByName(entry.EntityId);
            // Shelf entries whose template cannot be found are skipped.
            if (currBlockData != null) {            
                GameObject shopItemGO = ServiceLocator.ResourceCache.FetchPrefabFromDisk("StatueStoreItem");
                ScrollPanel.AddChild(shopItemGO.transform);
                shopItemGO.GetComponent<StatueShopItem>().Setup(this, entry.EntityId, tabId);
                // Links the item's drag handler to the scroll view so dragging over an item
                // scrolls the list.
                shopItemGO.GetComponent<UIDragScrollView>().scrollView = ScrollRoot.GetComponent<UIScrollView>();
                shopItemGO.transform.localScale = Vector3.one;
                shopItemGO.transform.localPosition = Vector3.zero;
                shopItemGO.name = entry.EntityId;
            }
        }
        ScrollPanel.Reposition();
    }
}
