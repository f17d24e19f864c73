/*
 * One inbox row. Init stores the message and parent popup, sets the sent time and lays the row out
 * by message type: event prize, hero or resource grant. OnClaimClicked claims through the message,
 * and for non-blocking claims defers Cleanup to frame end; Cleanup shows flyups and then hands the
 * row back to the parent popup. The chest-opening path goes BeginOpen, then the opening animation,
 * a chest-claim transaction and a results popup. It ends only when the animation has completed and
 * the results' assets are loaded. Selling a hero goes through a confirmation popup and
 * Message.Cancel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InboxUIItem : MonoBehaviour
{
    protected InboxPopup ParentPopup;
    protected InboxItem Message;

    public GameObject IconRoot;
    public UILabel TitleLabel;
    public UILabel QuantityLabel;
    public UILabel DescriptionLabel;
    public UILabel CTALabel;
    public UILabel AgoLabel;

    public GameObject TwoButtonLayoutGO;
    public GameObject OneButtonLayoutGO;
    public UILabel AcceptButtonUILabel;
    public UILabel DeclineButtonUILabel;

    // Event Over Grants
    public GameObject[] ItemContainers;
    public GameObject[] IconContainers;
    public UILabel[] ItemLabels;
    public HeroChiclet[] ItemChiclets;

    /// <summary>
    /// Set only when a hero sale is confirmed, so HandleFlyup shows the sale proceeds instead of
    /// the hero-placed text.
    /// </summary>
    protected bool DidCancel = false;
    /// <summary>
    /// Filled by ConfirmHeroSell and read by DoHeroSoldFlyup.
    /// </summary>
    protected string HeroSoldResource;
    protected int HeroSoldCount;

    /// <summary>
    /// These four fields coordinate the chest opening, which finishes only when the animation flag,
    /// the assets flag and the results popup are all set.
    /// </summary>
    protected ShopResultsPopup OpenResultsPopup;
    protected OpenItemAnimationSequence AnimSequence;
    protected bool OpenAnimationComplete;
    protected bool AllAssetsLoaded;

    /// <summary>
    /// Message types other than the three handled cases leave the row as its prefab laid it out.
    /// </summary>
    public void Init(InboxItem message, InboxPopup popup)
    {
        Message = message;
        ParentPopup = popup;

        // AgoLabel may be unassigned on some row prefabs and is skipped then. SentOn is scaled by
        // 1000 before being formatted.
        if (AgoLabel != null)
        {
            AgoLabel.text = Util.FormatChatTime(message.SentOn * 1000L);
        }

        switch (message.MessageType)
        {
            case "EventGrant":
                SetupAsEventPrizeGrant();
                break;
            case "HeroGrant":
                SetupAsHeroGrant();
                break;
            case "ResourceGrant":
                SetupAsResourceGrant();
                break;
        }
    }

    /// <summary>
    /// Fills up to six grant slots. Slot 0 holds the hero chiclet if the message has a hero. Each
    /// later asset gets one slot, with its quantity read from Args under the asset's name (default
    /// 1), and unused slots are hidden. With a hero and three assets, slots 0 to 3 are shown and
    /// slots 4 and 5 are hidden; assets beyond the sixth slot are dropped.
    /// </summary>
    public void SetupAsEventPrizeGrant()
    {
        // Icon
        TitleLabel.text = JB.LocWithParams("inbox_event_over_title", Hash.Create("name", Message.Args["EventTitle"]));
        DescriptionLabel.text = JB.LocWithParams("inbox_event_rank", Hash.Create("rank", Convert.ToInt32(Message.Args["EventRank"]).ToString("N0")));
        CTALabel.text = JB.Loc("inbox_claim_item");
        ServiceLocator.ResourceCache.Create(Message.Args["EventIcon"].ToString(), IconRoot, icon =>
        {
            if (icon != null)
            {
                IconRoot.AddChild(icon);
                icon.transform.localPosition = Vector3.zero;
                icon.transform.localScale = Vector3.one;
                icon.GetComponent<UIWidget>().depth = 5;
            }
        });

        int grantIdx = 0;

        if (Message.Hero != null && !string.IsNullOrEmpty(Message.Hero.EntityTemplateId))
        {
            ItemContainers[0].SetActive(true);
            IconContainers[0].SetActive(false);
            ItemLabels[0].text = string.Empty;

            ItemChiclets[0].gameObject.SetActive(true);
            ItemChiclets[0].Init(Message.Hero, true, true, true);
            grantIdx++;
        }

        if (Message.Assets != null)
        {
            foreach (string asset in Message.Assets)
            {
                // The hero is already shown in slot 0, so its template id is not counted again as
                // an asset.
                if (Message.Hero != null && asset == Message.Hero.EntityTemplateId)
                {
                    continue;
                }

                if (grantIdx < 6)
                {
                    int quantity = 1;

                    if (Message.Args.ContainsKey(asset))
                    {
                        quantity = Convert.ToInt32(Message.Args[asset]);
                    }

                    ItemContainers[grantIdx].SetActive(true);
                    IconContainers[grantIdx].SetActive(true);
                    ItemLabels[grantIdx].text = quantity.ToString("N0");
                    ItemChiclets[grantIdx].gameObject.SetActive(false);

                    GameObject prefab = ServiceLocator.EntityTemplates.getEntityTemplateByName(asset);
                    AssetComponent a = prefab.GetComponent<AssetComponent>();

                    // grantIdx is a single local captured by the lambda and keeps increasing. The
                    // callback may run later, so it needs this per-iteration copy to target the
                    // right container.
                    int scopeHack = grantIdx;
                    ServiceLocator.ResourceCache.Create(a.Icon, IconContainers[scopeHack], (go) =>
                    {
                        IconContainers[scopeHack].AddChild(go);
                        go.transform.localPosition = Vector3.zero;

                        // Small icons (width at most 60, height under 60) are drawn at double
                        // size, so a 48x48 icon becomes 96x96. Larger icons keep their size, and
                        // the container's own background sprite is turned off.
                        if (go.GetComponent<UIWidget>().width <= 60 && go.GetComponent<UIWidget>().height < 60)
                        {
                            go.transform.localScale = new Vector3(2, 2, 2);
                        }
                        else
                        {
                            go.transform.localScale = Vector3.one;
                            IconContainers[scopeHack].GetComponent<UISprite>().enabled = false;
                        }

                        go.GetComponent<UIWidget>().depth = 20;
                    });

                    grantIdx++;
                }
            }
        }

        if (grantIdx < 6)
        {
            for (int i = grantIdx; i < 6; ++i)
            {
                ItemContainers[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Uses the two-button layout (sell and claim) when the hero template's statistics say this
    /// hero can be sold, and the single claim button otherwise. The icon is a HeroChiclet prefab
    /// placed under IconRoot.
    /// </summary>
    public void SetupAsHeroGrant()
    {
        var sc = ServiceLocator.EntityTemplates.getEntityTemplateByName(Message.Hero.EntityTemplateId).GetComponent<StatisticsComponent>();
        bool canSell = false;
        if (sc.CanSell(Message.Hero))
        {
            canSell = true;
        }

        // Layout
        if (canSell)
        {
            OneButtonLayoutGO.SetActive(false);
            TwoButtonLayoutGO.SetActive(true);
            DeclineButtonUILabel.text = JB.Loc("button_label_sell");
            AcceptButtonUILabel.text = JB.Loc("inbox_claim_item");
        }
        else
        {
            OneButtonLayoutGO.SetActive(true);
            TwoButtonLayoutGO.SetActive(false);
            CTALabel.text = JB.Loc("inbox_claim_item");
        }

        // Text
        QuantityLabel.text = JB.Loc("inbox_new_hero");
        DescriptionLabel.text = JB.LocWithParams("inbox_new_hero_description", Hash.Create("class", JB.Loc(Message.Hero.EntityTemplateId, "Classes")));
        TitleLabel.text = JB.Loc(Message.Hero.EntityTemplateId, "Classes");

        // Icon
        GameObject chicklet = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
        IconRoot.AddChild(chicklet);
        chicklet.transform.localScale = Vector3.one;
        chicklet.transform.localPosition = Vector3.zero;
        HeroChiclet he = chicklet.GetComponent<HeroChiclet>();
        // AtMaxLevel is set before Init.
        he.AtMaxLevel = false;
        he.Init(Message.Hero, true, true, true);
    }

    /// <summary>
    /// Title and description are chosen by the first match among refill, blocking claim, the Items
    /// table, the Resources table, and otherwise the shop item configuration. Later steps then
    /// overwrite that text, last write wins: a ResourceComponent, then an admin message, then the
    /// chest title.
    /// </summary>
    public void SetupAsResourceGrant()
    {
        // Layout
        OneButtonLayoutGO.SetActive(true);
        TwoButtonLayoutGO.SetActive(false);

        // Text
        string itemName = Message.Args["Resource"] as string;
        double itemQuant = Convert.ToDouble(Message.Args["Quantity"]);
        if (Message.RequiresBlockingClaim)
        {
            CTALabel.text = JB.Loc("inbox_open_resource");
        }
        else
        {
            CTALabel.text = JB.Loc("inbox_claim_resource");
        }
        TitleLabel.text = string.Empty;
        DescriptionLabel.text = string.Empty;
        // The quantity is prefixed with "<", so 2500 shows as "<2,500".
        QuantityLabel.text = "<" + itemQuant.ToString("N0");

        GameObject prefab = ServiceLocator.EntityTemplates.getEntityTemplateByName(itemName);
        if (Message.IsResourceRefill)
        {
            TitleLabel.text = JB.Loc(itemName, "Resources");
            DescriptionLabel.text = JB.Loc(itemName + "_title");
        }
        else  if (Message.RequiresBlockingClaim)
        {
            // Support custom text
            if (JB.HasKey(itemName + "_title", "General"))
            {
                TitleLabel.text = JB.Loc(itemName + "_title");
                DescriptionLabel.text = JB.Loc(itemName + "_tooltip");
            }
            else
            {
                // Defaults to using shop item configuration
                ShopItemConfigurationComponent sc = prefab.GetComponent<ShopItemConfigurationComponent>();

                if (sc != null)
                {
                    TitleLabel.text = sc.Title;
                    DescriptionLabel.text = sc.ShortDescription;
                }
            }
        }
        else if (JB.HasKey(itemName, "Items"))
        {
            TitleLabel.text = JB.Loc(itemName, "Items");
            DescriptionLabel.text = JB.LocWithParams("inbox_new_item_description", Hash.Create("resource", JB.Loc(itemName, "Items")));
        }
        else if (JB.HasKey(itemName, "Resources"))
        {
            TitleLabel.text = JB.Loc(itemName, "Resources");

            // Default text pulls from Resource component
            string amount = itemName + "_amountPlural";
            // Quantities of one or less use the singular key, so 1 and 0 pick _amountSingular and
            // 2 picks _amountPlural.
            if (itemQuant <= 1)
            {
                amount = itemName + "_amountSingular";
            }

            string resourceWithQuantity = JB.LocWithParams(amount, "Resources", Hash.Create("amount", itemQuant.ToString("N0")));
            DescriptionLabel.text = JB.LocWithParams("inbox_new_resource_description", Hash.Create("resourceWithQuantity", resourceWithQuantity));
        }
        else
        {
            ShopItemConfigurationComponent sc = prefab.GetComponent<ShopItemConfigurationComponent>();

            if (sc != null)
            {
                TitleLabel.text = sc.Title;
                DescriptionLabel.text = sc.ShortDescription;
            }
        }

        // Default text pulls from Resource component
        ResourceComponent rc = prefab.GetComponent<ResourceComponent>();
        if (rc != null)
        {
            if (!string.IsNullOrEmpty(rc.Title))
            {
                TitleLabel.text = JB.Loc(rc.Title, "Resources");
            }

            if (!string.IsNullOrEmpty(rc.AmountPlural))
            {
                string amount = rc.AmountPlural;

                if (itemQuant <= 1)
                {
                    amount = rc.AmountSingular;
                }

                string resourceWithQuantity = JB.LocWithParams(amount, "Resources", Hash.Create("amount", itemQuant.ToString("N0")));
                DescriptionLabel.text = JB.LocWithParams("inbox_new_resource_description", Hash.Create("resourceWithQuantity", resourceWithQuantity));
            }
        }

        // A non-empty admin message replaces any description chosen so far.
        if (!string.IsNullOrEmpty(Message.AdminMessage))
        {
            DescriptionLabel.text = Message.AdminMessage;
        }

        AssetComponent c = prefab.GetComponent<AssetComponent>();

        // Templates whose name starts with "e_chest_" are drawn by a CustomChest added to this
        // row, with ScaleChestIcon as its callback. Their description becomes the shop item's
        // title.
        if (itemName.IndexOf("e_chest_") == 0)
        {
            ShopItemConfigurationComponent sc = prefab.GetComponent<ShopItemConfigurationComponent>();
            DescriptionLabel.text = sc.Title;

            var chest = gameObject.AddComponent<CustomChest>();
            chest.DefaultContainer = IconRoot;
            chest.Init(sc, ScaleChestIcon);
        }
        else if (c != null)
        {
            // Other assets load their framed icon at width 100, keeping the aspect ratio, one
            // depth above the quantity label.
            ServiceLocator.ResourceCache.Create(c.FramedIcon, IconRoot, (icon) =>
            {
                if (icon != null)
                {
                    IconRoot.AddChild(icon);
                    icon.transform.localPosition = Vector3.zero;
                    icon.transform.localScale = Vector3.one;
                    icon.GetComponent<UIWidget>().keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
                    icon.GetComponent<UIWidget>().SetWidth(100);
                    icon.GetComponent<UIWidget>().depth = QuantityLabel.GetComponent<UIWidget>().depth + 1;
                }
            });
        }
    }

    /// <summary>
    /// Sets every child of IconRoot to width 100, keeping its aspect ratio, at depth 10. Each child
    /// is expected to carry a UIWidget.
    /// </summary>
    public void ScaleChestIcon()
    {
        foreach (Transform t in IconRoot.transform)
        {
            t.GetComponent<UIWidget>().keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
            t.GetComponent<UIWidget>().SetWidth(100);
            t.GetComponent<UIWidget>().depth = 10;
        }
    }

    /// <summary>
    /// Resource grants show a flyup only when the claim is neither blocking nor a refill. For event
    /// grants the hero text comes first, and the resource flyups then start 0.2 s later.
    /// </summary>
    public void HandleFlyup()
    {
        switch (Message.MessageType)
        {
            case "HeroGrant":

                if (DidCancel)
                {
                    DoHeroSoldFlyup();
                }
                else
                {
                    DoHeroFlyup();
                }

                break;
            case "ResourceGrant":
                if (!Message.RequiresBlockingClaim && !Message.IsResourceRefill)
                {
                    DoResourceFlyup();
                }

                break;
            case "EventGrant":
                float delay = 0;

                if (Message.Hero != null && !string.IsNullOrEmpty(Message.Hero.EntityTemplateId))
                {
                    DoEventHeroFlyup();
                    delay += 0.2f;
                }

                ServiceLocator.SoundManager.PlayClip("HB Title_Up_Bonus Stinger v1");

                DoEventResourceFlyup(delay);
                break;
        }
    }

    public void DoHeroFlyup(bool doSound = true)
    {
        if (doSound)
        {
            ServiceLocator.SoundManager.PlayClip("HB Title_Up_Bonus Stinger v1");
        }

        ServiceLocator.UIManager.ShowFlyupText(JB.LocWithParams("e_flyup_heroplaced_message", Hash.Create("className", JB.Loc(Message.Hero.EntityTemplateId, "Classes"))));
    }

    public void DoHeroSoldFlyup()
    {
        // Shows the resource and count stored by ConfirmHeroSell.
        string itemName = HeroSoldResource;
        ServiceLocator.UIManager.ShowResourceFlyup(itemName, HeroSoldCount);
    }

    public void DoEventHeroFlyup()
    {
        ServiceLocator.UIManager.ShowFlyupText(JB.LocWithParams("inbox_defer", Hash.Create("item", JB.Loc(Message.Hero.EntityTemplateId, "Classes"))));
    }

    public void DoResourceFlyup()
    {
        string itemName = Message.Args["Resource"] as string;
        double itemQuant = Convert.ToDouble(Message.Args["Quantity"]);

        ServiceLocator.UIManager.ShowResourceFlyup(itemName, itemQuant);
    }

    /// <summary>
    /// Every Args entry except the three event display keys is treated as a resource name mapped to
    /// a quantity. Each gets a colored flyup, and every one after the first waits 0.2 s longer.
    /// With a hero shown first, the first resource starts at 0.2 s and the second at 0.4 s.
    /// </summary>
    public void DoEventResourceFlyup(float delay)
    {
        foreach (KeyValuePair<string, object> item in Message.Args)
        {
            if (item.Key != "EventTitle" && item.Key != "EventRank" && item.Key != "EventIcon")
            {
                string itemName = item.Key;
                double itemQuant = Convert.ToDouble(item.Value);
                // The message text carries only the quantity; the resource is identified through
                // itemName.
                string msg = JB.LocWithParams("inbox_defer", Hash.Create("item", itemQuant.ToString("N0")));

                if (itemName == "e_resource_coin")
                {
                    ServiceLocator.UIManager.ShowFlyupTextForResource(msg, new Color(1.0f, 0.9098039f, 0.1764706f), itemName, delay);
                }
                else if (itemName == "e_resource_food")
                {
                    ServiceLocator.UIManager.ShowFlyupTextForResource(msg, new Color(0.90588236f, 0.69411767f, 0.0f), itemName, delay);
                }
                else if (itemName == "e_resource_upgradematerials")
                {
                    ServiceLocator.UIManager.ShowFlyupTextForResource(msg, new Color(0.16470589f, 0.8156863f, 1.0f), itemName, delay);
                }
                else
                {
                    ServiceLocator.UIManager.ShowFlyupTextForResource(msg, new Color(1.0f, 1.0f, 1.0f), itemName, delay);
                }

                delay += 0.2f;
            }
        }
    }

    /// <summary>
    /// Nothing happens when CanClaim is false. Cleanup is deferred to frame end only for
    /// non-blocking claims, since blocking claims finish through the opening sequence.
    /// </summary>
    public void OnClaimClicked()
    {
        if (Message.CanClaim())
        {
            ServiceLocator.Stats.Count("inbox", "claim", Message.MessageType);

            Message.Claim(this);

            if (!Message.RequiresBlockingClaim)
            {
                JB.OnFrameEnd(Cleanup);
            }
        }
    }

    /// <summary>
    /// Takes the opening animation from the shop configuration of the template named in
    /// Args["Resource"] and places it in the parent popup. The callbacks are passed by method name,
    /// so renaming OnOpenAnimationComplete or OnOpenAnimationReady breaks this link.
    /// </summary>
    public void BeginOpen()
    {
        string itemName = Message.Args["Resource"] as string;
        GameObject prefab = ServiceLocator.EntityTemplates.getEntityTemplateByName(itemName);
        ShopItemConfigurationComponent sc = prefab.GetComponent<ShopItemConfigurationComponent>();
        AnimSequence = sc.GetAnimationSequence();
        ParentPopup.RenderOpeningSequence(AnimSequence);
        AnimSequence.StartAnim(this, sc, "OnOpenAnimationComplete", "OnOpenAnimationReady");
    }

    /// <summary>
    /// The claim transaction is queued only once the animation reports it is ready, and its success
    /// opens the results popup.
    /// </summary>
    public void OnOpenAnimationReady()
    {
        // Now run the transaction
        string itemName = Message.Args["Resource"] as string;
        ClaimTreasureChestInboxTransaction t = new ClaimTreasureChestInboxTransaction(itemName, Message.MessageId);
        t.SuccessCallback = OnTreasureChestSuccess;
        t.queue();
    }

    /// <summary>
    /// The opening finishes only when the results assets are loaded and the results popup exists.
    /// If this runs earlier, only the flag is set here, and OnAllAssetsLoaded later asks the
    /// sequence to complete.
    /// </summary>
    public void OnOpenAnimationComplete()
    {
        OpenAnimationComplete = true;

        if (OpenAnimationComplete && AllAssetsLoaded && OpenResultsPopup != null)
        {
            OpenResultsPopup.CompleteInit();
            Destroy(AnimSequence.gameObject);
            Cleanup();
        }
    }

    /// <summary>
    /// Sets the assets flag and, if an opening animation exists, asks it to complete.
    /// </summary>
    public void OnAllAssetsLoaded()
    {
        AllAssetsLoaded = true;

        // Complete animation
        if (AnimSequence != null)
        {
            AnimSequence.CompleteAnim();
        }
    }

    /// <summary>
    /// Marks the message dirty, so the parent rebuilds the whole list after Cleanup. It opens the
    /// results popup named by the shop configuration and passes it the purchase results. The popup
    /// is asked to call OnAllAssetsLoaded on this row by name.
    /// </summary>
    public void OnTreasureChestSuccess(BaseTransaction bxact)
    {
        Message.DidDirty = true;

        ClaimTreasureChestInboxTransaction t = bxact as ClaimTreasureChestInboxTransaction;
        GameObject shopPrefab = ServiceLocator.EntityTemplates.getEntityTemplateByName(t.EntityTemplateId);
        ShopPurchaseResults psr = t.PurchaseResults;
        ShopComponent sc = shopPrefab.GetComponent<ShopComponent>();
        ShopItemConfigurationComponent itconfig = shopPrefab.GetComponent<ShopItemConfigurationComponent>();

        ShopResultsPopup results = ServiceLocator.UIManager.OpenPopupImmediate<ShopResultsPopup>(itconfig.resultsPopupPrefabName, true, false);
        OpenResultsPopup = results;

        Dictionary<string, object> args = new Dictionary<string, object>();
        args["ShopComponent"] = sc;
        args["PurchasedItems"] = psr.Items;
        args["PurchasedItemsRaw"] = ((IPurchaseHeroesResult)psr).ItemsRaw;
        args["GrantedHeroes"] = ((IPurchaseHeroesResult)psr).Heroes;

        results.Setup(null, args, "OnAllAssetsLoaded", this);
    }

    /// <summary>
    /// Only hero grants react to the cancel button.
    /// </summary>
    public void OnCancelClicked()
    {
        switch (Message.MessageType)
        {
            case "HeroGrant":
                ConfirmHeroSell();
                break;
        }
    }

    /// <summary>
    /// Computes the sale grants from the hero template's "OnSell" triggers, with the hero passed as
    /// callback data. The first grant whose entity has an AssetComponent is stored for the flyup.
    /// If none has one, the name stays null and the quantity stays 0.
    /// </summary>
    public void ConfirmHeroSell()
    {
        GameObject go = ServiceLocator.EntityTemplates.getEntityTemplateByName(Message.Hero.EntityTemplateId);
        string itemName = null;
        double itemQuant = 0.0f;
        string itemIcon = null;

        Dictionary<string, object> callbackData = new Dictionary<string, object>();
        callbackData["heroData"] = Message.Hero;
        Dictionary<string, double> grants = ServiceLocator.TriggerManager.GetGrants(go.GetComponent<TriggerComponent>().GetTriggersByKey("OnSell"), callbackData);

        foreach (KeyValuePair<string, double> kvp in grants)
        {
            GameObject grantEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(kvp.Key);

            if (grantEntity.HasComponent<AssetComponent>())
            {
                itemQuant = kvp.Value;
                itemName = kvp.Key;
                AssetComponent i = grantEntity.GetComponent<AssetComponent>();
                itemIcon = i.Icon;
                break;
            }
        }

        // The cast truncates, so a grant of 12.7 is stored as 12.
        HeroSoldCount = (int) itemQuant;
        HeroSoldResource = itemName;

        // The popup calls SellHeroConfirmed by name when the sale is confirmed.
        OneButtonPopup ppop = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup", true, false);
        ppop.SetupSell(JB.Loc("sell_hero_title"), JB.LocWithParams("sell_hero_desc", Hash.Create("hero", JB.Loc(Message.Hero.EntityTemplateId, "Classes"), "amount", itemQuant.ToString(), "itemName", JB.Loc(itemName, "Resources"))), JB.Loc("sell_hero_desc2"), itemQuant, JB.Loc("button_label_keep_hero"), itemIcon, JB.Loc("button_label_sell"), this, "SellHeroConfirmed");
    }

    public void SellHeroConfirmed()
    {
        // DidCancel is set before Cleanup so that HandleFlyup shows the sale proceeds.
        DidCancel = true;
        Message.Cancel();
        JB.OnFrameEnd(Cleanup);
    }

    /// <summary>
    /// The flyup runs before the parent is notified, because HandleMessageClaimed may destroy this
    /// row's object immediately.
    /// </summary>
    public void Cleanup()
    {
        HandleFlyup();
        ParentPopup.HandleMessageClaimed(this, Message.DidDirty);
    }
}
