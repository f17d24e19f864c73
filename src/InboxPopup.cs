/*
 * Inbox popup that lists inbox messages as rows, above bars for the player's coins, materials and
 * food and a gem count. Setup must run first: it records a view stat, reports the popup ready,
 * sets the title and bars, and hides the list at zero alpha. OnOpen builds the rows, then
 * repositions the grid and fades the list in after a 0.1 s timeout. Each row calls
 * HandleMessageClaimed when it finishes, which either rebuilds all rows from the inbox service or
 * removes just that row, then refreshes the bars.
 */
using System;
using UnityEngine;

public class InboxPopup : PopupBehavior
{
    public UILabel CurrentMaterialsLabel;
    public UIProgressBar MaterialBar;
    public UILabel MaxMaterialsLabel;
    public UILabel CurrentCoinsLabel;
    public UIProgressBar CoinBar;
    public UILabel MaxCoinsLabel;
    public UILabel CurrentFoodLabel;
    public UIProgressBar FoodBar;
    public UILabel CurrentGemsLabel;

    public UIGrid ScrollPanel;
    public GameObject ScrollRoot;
    public GameObject OpenSequenceRoot;

    public UILabel TitleLabel;
    public UILabel EmptyLabel;

    public void Setup()
    {
        ServiceLocator.Stats.Count("inbox", "view");

        ServiceLocator.UIManager.OnPopupReady(this);
        TitleLabel.text = JB.Loc("mailbox_title");
        UpdateBars();

        EmptyLabel.gameObject.SetActive(false);
        // The list stays invisible until OnOpen's delayed reposition fades it in over 0.5 s.
        ScrollRoot.GetComponent<UIPanel>().alpha = 0;
    }

    public override void OnOpen()
    {
        PopulateInboxItems();

        // The grid is repositioned once more 0.1 s after the rows are built, and only then is the
        // list faded in.
        ServiceLocator.CoroutineEngine.SetTimeout(0.1f, () =>
        {
            ScrollPanel.Reposition();
            TweenUtil.FadeIn(ScrollRoot, 0.5f);
        });
    }

    /// <summary>
    /// Parents an item's opening animation under OpenSequenceRoot and resets its local position and
    /// scale, so it sits at the root's origin at unit size.
    /// </summary>
    public void RenderOpeningSequence(OpenItemAnimationSequence seq)
    {
        OpenSequenceRoot.AddChild(seq.gameObject);
        seq.gameObject.transform.localPosition = Vector3.zero;
        seq.gameObject.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// When DidDirty is true the claim changed the inbox contents, so every row is rebuilt from the
    /// service. Otherwise only the claimed row is removed. The bars are refreshed in both cases.
    /// </summary>
    public void HandleMessageClaimed(InboxUIItem item, bool DidDirty)
    {
        if (DidDirty)
        {
            PopulateInboxItems();
        }
        else
        {
            ScrollPanel.RemoveChild(item.gameObject.transform);
            // Destroyed at once rather than at frame end, so the row is gone before the empty
            // check and the bar refresh.
            DestroyImmediate(item.gameObject);

            // The empty label appears only when the service reports no items left.
            if (ServiceLocator.Inbox.ItemCount <= 0)
            {
                EmptyLabel.gameObject.SetActive(true);
                EmptyLabel.text = JB.Loc("mailbox_empty");
            }
        }

        UpdateBars();
    }

    /// <summary>
    /// Rebuilds every row from ServiceLocator.Inbox.CurrentItems. The prefab is chosen in priority
    /// order: EventGrant type, then admin messages, then Subscription source, otherwise the generic
    /// resource row.
    /// </summary>
    public void PopulateInboxItems()
    {
        // Destroy existing chicklets
        foreach (Transform child in ScrollPanel.GetChildList())
        {
            ScrollPanel.RemoveChild(child);
            DestroyImmediate(child.gameObject);
        }

        // Create new ones
        if (ServiceLocator.Inbox.ItemCount > 0)
        {
            EmptyLabel.gameObject.SetActive(false);
            // The counter starts at the item count and drops by one per item. With three items,
            // the rows are named "003", "002" and "001" in list order.
            int chickletCount = ServiceLocator.Inbox.CurrentItems.Count;

            foreach (InboxItem item in ServiceLocator.Inbox.CurrentItems)
            {
                GameObject chicklet = null;

                if (item.MessageType == "EventGrant")
                {
                    chicklet = ServiceLocator.ResourceCache.FetchPrefabFromDisk("MailboxEventOverItem");
                }
                else if (item.IsAdminMessage)
                {
                    chicklet = ServiceLocator.ResourceCache.FetchPrefabFromDisk("MailboxAdminResourceItem");
                }
                else if (item.MessageSource == "Subscription")
                {
                    chicklet = ServiceLocator.ResourceCache.FetchPrefabFromDisk("MailboxSubscriptionItem");
                }
                else
                {
                    chicklet = ServiceLocator.ResourceCache.FetchPrefabFromDisk("MailboxResourceItem");
                }

                ScrollPanel.AddChild(chicklet.transform);
                chicklet.GetComponent<UIDragScrollView>().scrollView = ScrollRoot.GetComponent<UIScrollView>();
                // If a row's Init throws, that row is destroyed and the exception is swallowed.
                // The counter still decreases, so the remaining rows keep their names.
                try
                {
                    chicklet.GetComponent<InboxUIItem>().Init(item, this);
                    chicklet.transform.localScale = Vector3.one;
                    chicklet.transform.localPosition = Vector3.zero;
                    chicklet.name = chickletCount.ToString("D3");
                }
                catch
                {
                    Destroy(chicklet);
                }

                chickletCount--;
            }

            // Lays out the rows that were just added.
            ScrollPanel.Reposition();
        }
        else
        {
            EmptyLabel.gameObject.SetActive(true);
            EmptyLabel.text = JB.Loc("mailbox_empty");
        }
    }

    /// <summary>
    /// Reads each resource's current and capacity values from the player. Each bar shows value
    /// divided by capacity, and only the food bar is clamped.
    /// </summary>
    public void UpdateBars()
    {
        // Coins
        double coins = GameState.Player.GetResourceValue("e_resource_coin");
        MaxCoinsLabel.text = JB.LocWithParams("max_label", Hash.Create("amount", GameState.Player.GetResourceValue("e_resource_coin_capacity").ToString("N0")));
        CurrentCoinsLabel.text = coins.ToString("N0");
        CoinBar.value = (float) (coins / GameState.Player.GetResourceValue("e_resource_coin_capacity"));

        // Materials
        double mats = GameState.Player.GetResourceValue("e_resource_upgradematerials");
        MaxMaterialsLabel.text = JB.LocWithParams("max_label", Hash.Create("amount", GameState.Player.GetResourceValue("e_resource_upgradematerials_capacity").ToString("N0")));
        CurrentMaterialsLabel.text = mats.ToString("N0");
        MaterialBar.value = (float) (mats / GameState.Player.GetResourceValue("e_resource_upgradematerials_capacity"));

        // Food
        double food = GameState.Player.GetResourceValue("e_resource_food");
        int foodCap = (int)GameState.Player.GetResourceValue("e_resource_food_capacity");

        // Food over capacity is tinted with the [FFEF6B] tag. The separator and cap are tagged
        // white either way. Food 1200 with cap 1000 shows a tinted "1,200" followed by "/1000",
        // because the cap is not N0-formatted.
        if (foodCap < food)
        {
            CurrentFoodLabel.text = "[FFEF6B]" + food.ToString("N0") + "[FFFFFF]/" + foodCap;
        }
        else
        {
            CurrentFoodLabel.text = food.ToString("N0") + "[FFFFFF]/" + foodCap;
        }
        // Clamped because food can exceed capacity: 1200/1000 gives 1.2, which shows as a full
        // bar.
        FoodBar.value = Mathf.Min((float) (food / GameState.Player.GetResourceValue("e_resource_food_capacity")), 1.0f);

        // Gems
        double gems = GameState.Player.GetResourceValue("e_resource_premium");
        CurrentGemsLabel.text = gems.ToString("N0");
    }
}
