/*
 * Renders one statue shop entry and forwards clicks to the owning workshop popup. Setup reads the
 * template's asset and shop components, then shows the title, description, cost and icon. From the
 * shop requirements it derives two display states. Locked disables the purchase button and tints
 * the cost icon; greyed out also grays the backgrounds and icons. Icons load asynchronously, so
 * their callbacks read the locked and greyout values computed earlier in Setup.
 */
using UnityEngine;

public class StatueShopItem : MonoBehaviour {
    protected StatueWorkshopPopup ParentPopup;
    public UILabel ShopItemTitle;
    public UILabel ShopItemDescription;

    public UILabel QuantityLabel;
    public GameObject CostIconRoot;
    public GameObject IconRoot;

    public UIButton PurchaseButton;
    public UISprite PurchaseButtonBG;
    public GameObject RedBG;
    public GameObject GreenBG;
    public GameObject BlueBG;
    public GameObject PurpleBG;

    [System.NonSerialized]
    public string EntityTemplateId;

    /// <summary>
    /// The category picks the background; a value other than Type0 to Type3 leaves all four hidden.
    /// </summary>
    public void Setup(StatueWorkshopPopup parent, string entityTemplateId, string category) {
        ParentPopup = parent;
        RedBG.SetActive(category == "Type0");
        GreenBG.SetActive(category == "Type2");
        BlueBG.SetActive(category == "Type1");
        PurpleBG.SetActive(category == "Type3");
        EntityTemplateId = entityTemplateId;
        ShopItemTitle.text = JB.Loc(entityTemplateId + "_title", "Buildings");
        ShopItemDescription.text = JB.Loc(entityTemplateId + "_desc", "Buildings");

        GameObject entityAsset = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
        AssetComponent buildingAsset = entityAsset.GetComponent<AssetComponent>();
        ShopComponent shop = entityAsset.GetComponent<ShopComponent>();

        // Only the first resource required for Purchase is shown as the cost. Its counter name is
        // the template id of the spent resource, and its value is truncated to int.
        var ResourceRequirements = shop.ShopRequirements.GetResourcesRequired("Purchase");
        var entityId = ResourceRequirements[0].CounterName;
        GameObject ingredient = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityId);
        int quantity = (int) ResourceRequirements[0].Value;

        // check if the option should be greyed out
        bool lockedState = false;
        bool greyoutState = false;

        // locked state will disable the button and make the reward / cost lighter in tone, but the image is still colored
        if (!shop.ShopRequirements.Check("Purchase").Success) {
            lockedState = true;
        }

        // require greyout will disable the button and remove color from the whole thing, so use it sparingly
        if (shop.ShopRequirements.HasRequirements("Locked") && !shop.ShopRequirements.Check("Locked").Success) {
            RequirementCheckResult locked = shop.ShopRequirements.Check("Locked");
            if (!locked.Success) {
                foreach (Requirement r in locked.FailedRequirements) {
                    if (r.CounterName != "StatueBasePlaced") {
                        greyoutState = true;
                    }
                }
            }
            lockedState = true;
        }

        if (lockedState) {
            PurchaseButton.isEnabled = false;
        } else {
            PurchaseButton.isEnabled = true;
        }

        if (greyoutState) {
            DoGreyout();
        }

        ServiceLocator.ResourceCache.Create(buildingAsset.Icon, IconRoot, delegate(GameObject icon) {
            if (icon != null) {
                IconRoot.AddChild(icon);
                icon.transform.localPosition = Vector3.zero;
                icon.transform.localScale = Vector3.one;
                if (greyoutState) {
                    icon.GetComponent<UIWidget>().Grayscale();
                }
                // One below the title's depth, so the icon is drawn beneath the title.
                icon.GetComponent<UIWidget>().depth = ShopItemTitle.GetComponent<UIWidget>().depth - 1;
            }
        });

       
        AssetComponent ingredientAsset = ingredient.GetComponent<AssetComponent>();

        QuantityLabel.text = quantity.ToString("N0");

        ServiceLocator.ResourceCache.Create(ingredientAsset.Icon, CostIconRoot, delegate(GameObject go) {
            if (go != null) {
                CostIconRoot.AddChild(go);
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;
                go.GetComponent<UIWidget>().depth = QuantityLabel.depth;
                if (greyoutState) {
                    go.GetComponent<UIWidget>().Grayscale();
                } else if (lockedState) {
                    go.GetComponent<UIWidget>().color = FlyupTextBehavior.DESATURATED;
                }
            }
        });
    }

    public void DoGreyout() {
        RedBG.GetComponent<UIGradientSprite>().Grayscale();
        GreenBG.GetComponent<UIGradientSprite>().Grayscale();
        BlueBG.GetComponent<UIGradientSprite>().Grayscale();
        PurpleBG.GetComponent<UIGradientSprite>().Grayscale();
        PurchaseButtonBG.Grayscale();
    }

    public void OnClick() {
        ParentPopup.OnShopItemClick(this);
    }

}
