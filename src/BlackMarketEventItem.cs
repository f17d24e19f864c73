/*
 * Displays one purchasable entry of a black market event. An init method copies the offer's
 * template id, quantity, limit and purchase requirements into fields and builds an icon, then
 * SetUpUI fills in the title, quantity, cost slots, limit text, gear badges and sold banner.
 * InitHero handles templates carrying a StatisticsComponent and draws a HeroChiclet, while
 * InitResource loads the template's framed icon asynchronously. Afterwards SetBought and
 * UpdateLimitLabel refresh the entry, and BuyButtonPressed hands the stored offer data back to the
 * delegate.
 */
using System;

public class BlackMarketEventItem : UnityEngine.MonoBehaviour
{
	public UnityEngine.GameObject ItemIconRoot;

	public UnityEngine.GameObject GearNotifIcon;

	public UnityEngine.GameObject GearNotifPieceIcon;

	public UILabel TitleLabel;

	public UILabel QuantityLabel;

	public UILabel LimitLabel;

	public UnityEngine.GameObject[] Currencies;

	public UISprite[] CurrencyIcons;

	public UILabel[] CurrencyLabels;

	public UIGrid CenteredCurrenciesContainer;

	public UnityEngine.GameObject SoldBannerRoot;

	private string eventEtID;

	private IBlackMarketEventItem itemDelegate;

	/// <summary>
	/// Position of this offer in the event; it is used both to look up the purchase slot and to
	/// identify the item to the delegate.
	/// </summary>
	private int itemIndex;

	private string itemEtID;

	private double itemQuantity;

	private RequirementSet purchaseRequirements;

	/// <summary>
	/// Configured per-offer limit, shown only when the event manager has no purchase slot for this
	/// index.
	/// </summary>
	private int limit;

	private bool bought;

	public void InitHero(string eventEtID_, IBlackMarketEventItem itemDelegate_, UnityEngine.GameObject itemEtGO, int itemIndex_, BlackMarketEventCollectionItem collectionItem, bool bought_)
	{
		this.eventEtID = eventEtID_;
		this.itemDelegate = itemDelegate_;
		this.itemIndex = itemIndex_;
		this.itemEtID = collectionItem.EntityTemplateId;
		this.itemQuantity = collectionItem.Quantity;
		this.limit = Convert.ToInt32(collectionItem.Limit);
		this.purchaseRequirements = collectionItem.Purchase;
		this.bought = bought_;
		// A StatisticsComponent on the template is what this method treats as valid hero data;
		// without one no icon is built, but the rest of the UI is still set up.
		StatisticsComponent component = itemEtGO.GetComponent<StatisticsComponent>();
		if (component != null)
		{
			UnityEngine.GameObject gameObject = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
			this.ItemIconRoot.AddChild(gameObject);
			gameObject.transform.localScale = UnityEngine.Vector3.one;
			gameObject.transform.localPosition = UnityEngine.Vector3.zero;
			HeroChiclet component2 = gameObject.GetComponent<HeroChiclet>();
			component2.AtMaxLevel = false;
			component2.InitWithTemplate(this.itemEtID, true, true, true);
			// Evolve drives the star count and Promote the border of the chiclet.
			component2.SetEvolveStars(Convert.ToInt32(collectionItem.Evolve));
			component2.SetBorder(Convert.ToInt32(collectionItem.Promote));
		}
		else
		{
			UnityEngine.Debug.Log("Invalid hero data.");
		}
		this.SetUpUI();
	}

	public void InitResource(string eventEtID_, IBlackMarketEventItem itemDelegate_, UnityEngine.GameObject itemEtGO, int itemIndex_, BlackMarketEventCollectionItem collectionItem, bool bought_)
	{
		this.eventEtID = eventEtID_;
		this.itemDelegate = itemDelegate_;
		this.itemIndex = itemIndex_;
		this.itemEtID = collectionItem.EntityTemplateId;
		this.itemQuantity = collectionItem.Quantity;
		this.purchaseRequirements = collectionItem.Purchase;
		this.limit = Convert.ToInt32(collectionItem.Limit);
		this.bought = bought_;
		AssetComponent component = itemEtGO.GetComponent<AssetComponent>();
		if (component != null)
		{
			// The icon arrives through a callback, possibly after SetUpUI has run; a null result
			// leaves the root's placeholder sprite in place.
			ServiceLocator.ResourceCache.Create(component.FramedIcon, this.ItemIconRoot, delegate(UnityEngine.GameObject itemIconObject)
			{
				if (itemIconObject != null)
				{
					this.ItemIconRoot.AddChild(itemIconObject);
					itemIconObject.transform.localPosition = UnityEngine.Vector3.zero;
					itemIconObject.transform.localScale = UnityEngine.Vector3.one;
					// Clearing the root sprite's name removes the placeholder, and the icon is
					// drawn one depth above the root widget.
					this.ItemIconRoot.GetComponent<UISprite>().spriteName = string.Empty;
					itemIconObject.GetComponent<UIWidget>().depth = this.ItemIconRoot.GetComponent<UIWidget>().depth + 1;
				}
			}, false);
		}
		this.SetUpUI();
	}

	private void SetUpUI()
	{
		this.SetUpCostUI();
		this.TitleLabel.text = ServiceLocator.BlackMarketManager.LocalizedOfferName(this.itemEtID);
		// Quantities of 1 or less show no text; 2500 becomes "x2,500" with N0 grouping, whose
		// separator depends on the current culture.
		if (this.itemQuantity > 1.0)
		{
			this.QuantityLabel.text = "x" + this.itemQuantity.ToString("N0");
		}
		else
		{
			this.QuantityLabel.text = string.Empty;
		}
		this.UpdateLimitLabel();
		// The gear badge needs the player to be able to use the gear and to own none of it
		// (resource value exactly 0); the piece badge needs only craftable use.
		this.GearNotifIcon.SetActive(this.CanUseGear());
		this.GearNotifPieceIcon.SetActive(this.CanUseGearPiece());
		this.SoldBannerRoot.SetActive(this.bought);
	}

	private void SetUpCostUI()
	{
		int num = 0;
		// Only ConsumeResourceRequirement entries take a cost slot, and other types are skipped
		// without using one, so requirements [consume A, other, consume B] fill slots 0 and 1.
		// Once every icon slot is used, an error is logged and the remaining requirements are
		// dropped.
		for (int i = 0; i < this.purchaseRequirements.Requirements.Length; i++)
		{
			if (num >= this.CurrencyIcons.Length)
			{
				GameLog.error("Not enough currency icons/labels to support");
				break;
			}
			Requirement requirement = this.purchaseRequirements.Requirements[i];
			if (requirement.Type.Equals("ConsumeResourceRequirement"))
			{
				this.SetUpCostIcon(requirement.CounterName, this.CurrencyIcons[num]);
				this.CurrencyLabels[num].text = requirement.Value.ToString("N0");
				num++;
				// Currencies uses the same slot index as the icons and labels.
				this.Currencies[num - 1].SetActive(true);
			}
		}
		// Reposition lays out the grid again after the used currency slots have been switched on.
		this.CenteredCurrenciesContainer.Reposition();
	}

	private void SetUpCostIcon(string purchaseResourceEtID, UISprite currencyIcon)
	{
		// If the template or its AssetComponent is missing, the placeholder sprite stays as it is.
		UnityEngine.GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(purchaseResourceEtID, false);
		if (entityTemplateByName != null)
		{
			AssetComponent component = entityTemplateByName.GetComponent<AssetComponent>();
			if (component != null)
			{
				ServiceLocator.ResourceCache.Create(component.Icon, currencyIcon.gameObject, delegate(UnityEngine.GameObject go)
				{
					currencyIcon.gameObject.AddChild(go);
					go.transform.localPosition = UnityEngine.Vector3.zero;
					go.transform.localScale = UnityEngine.Vector3.one;
					go.GetComponent<UIWidget>().depth = currencyIcon.depth + 1;
					// The placeholder sprite is disabled only after the loaded icon has been
					// attached one depth above it.
					currencyIcon.enabled = false;
				}, false);
			}
		}
	}

	private bool CanUseGear()
	{
		return GameState.Player.CanUseGear(this.itemEtID) && GameState.Player.GetResourceValue(this.itemEtID) == 0.0;
	}

	private bool CanUseGearPiece()
	{
		return GameState.Player.CanUseCraftable(this.itemEtID);
	}

	/// <summary>
	/// Shows the sold banner and records the state; it does not refresh the limit label, which
	/// UpdateLimitLabel does separately.
	/// </summary>
	public void SetBought()
	{
		this.SoldBannerRoot.SetActive(true);
		this.bought = true;
	}

	public void UpdateLimitLabel()
	{
		// Live counts from the event manager take priority; without a purchase slot the label
		// shows 0 purchased against the configured limit, e.g. "0" and "5" for a limit of 5.
		BlackMarketEventPurchaseSlot purchaseSlot = ServiceLocator.BlackMarketEventManager.GetPurchaseSlot(this.eventEtID, this.itemIndex);
		if (purchaseSlot != null)
		{
			this.LimitLabel.text = JB.LocWithParams("blackmarketevent_limit", Hash.Create(new object[]
			{
				"purchased",
				purchaseSlot.Purchased.ToString("N0"),
				"limit",
				purchaseSlot.Limit.ToString("N0")
			}));
		}
		else
		{
			this.LimitLabel.text = JB.LocWithParams("blackmarketevent_limit", Hash.Create(new object[]
			{
				"purchased",
				"0",
				"limit",
				this.limit.ToString("N0")
			}));
		}
	}

	public void BuyButtonPressed()
	{
		// Passes this item along with the stored offer data, so the delegate has the instance on
		// which to call SetBought or UpdateLimitLabel.
		this.itemDelegate.AttemptBuyItem(this, this.itemIndex, this.itemEtID, this.itemQuantity, this.purchaseRequirements);
	}
}
