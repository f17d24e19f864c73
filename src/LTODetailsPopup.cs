/*
 * Shows a limited-time offer. Setup copies the offer's text and prices into labels, builds one row
 * per bundled item plus an optional alliance bonus row, and starts a once-per-second ticker. The
 * buy button hands the offer to the LTO manager with OnPurchaseComplete as the callback. That
 * callback shows staggered fly-up text for each item and closes the popup. Offer is assigned in
 * Setup and read by every later method, so Setup must run first.
 */
using UnityEngine;

public class LTODetailsPopup : PopupBehavior
{
	public UILabel TitleLabel;
	public UILabel SubtitleLabel;
	public UILabel CTALabel;
	public UILabel DiscountLabel;
	public GameObject DiscountContainerGO;
	public UILabel TimeLeftLabel;
	public UILabel PriceLabel;
	public UILabel UsuallyPriceLabel;
	public GameObject UsuallyPriceContainerGO;
	public UIGrid ScrollPanel;
	public GameObject ScrollRoot;
	public GameObject AllianceBonusPanel;
	public UILabel AlliancePanelDesc;

	protected LimitedTimeOfferComponent Offer;

	public void Setup(LimitedTimeOfferComponent ltoc)
	{
		Offer = ltoc;
		ServiceLocator.Stats.Count("lto","view",Offer.GetEntityTemplateId());
		TitleLabel.text = Offer.LtoTitle;
		SubtitleLabel.text = Offer.Description;
		CTALabel.text = Offer.CTA;
		// A null or empty discount text hides the whole discount badge instead of showing a blank
		// one.
		string discountText = Offer.DiscountText;
		if (!string.IsNullOrEmpty(discountText))
		{
			DiscountContainerGO.SetActive(true);
			DiscountLabel.text = discountText;
		}
		else DiscountContainerGO.SetActive(false);
		PriceLabel.text = Offer.IAP.FormattedPrice;
		InAppPurchaseComponent usualIap = Offer.UsualIAP;
		if (usualIap != null)
		{
			UsuallyPriceLabel.text = usualIap.FormattedPrice;
			// When a crossed-out usual price is shown, the sale price sits at local x 63; without
			// one it moves to x 5 into the freed space.
			PriceLabel.gameObject.transform.setLocalX(63);
		}
		else
		{
			UsuallyPriceContainerGO.SetActive(false);
			PriceLabel.gameObject.transform.setLocalX(5);
		}

		UpdateTicker();
		ServiceLocator.UIManager.OnPopupReady(this);

		foreach(LimitedTimeOfferComponent.LTOBundledItem item in ltoc.Contents)
		{
			GameObject itemGO = ServiceLocator.ResourceCache.FetchPrefabFromDisk("LTOPopupItem");
			LTODetailsItem detailsItem = itemGO.GetComponent<LTODetailsItem>();
			detailsItem.Setup(item);
			ScrollPanel.AddChild(itemGO.transform);
			itemGO.transform.localScale = Vector3.one;
			itemGO.transform.localPosition = Vector3.zero;
		}

		//so this is here now because not all LTOs have an Alliance contribution, so we'll shift the other items and show this item only if it's set
		if (!string.IsNullOrEmpty(ltoc.AllianceBonusEntityTemplateId))
		{
			// Every direct child of the popup moves 125 units left and the whole popup shrinks to
			// 90% to make room for the alliance panel.
			foreach (Transform child in transform)
			{
				child.localPosition = new Vector3(child.localPosition.x-125, child.localPosition.y, 0);
			}
			transform.localScale = new Vector3(.9f, .9f, 1);

			AllianceBonusPanel.SetActive(true);
			// The bonus is wrapped in a bundled-item record, so the same item prefab and
			// LTODetailsItem.Setup render it like any other content entry.
			LimitedTimeOfferComponent.LTOBundledItem allianceItem = new LimitedTimeOfferComponent.LTOBundledItem();
			allianceItem.EntityTemplateId = ltoc.AllianceBonusEntityTemplateId;
			allianceItem.Quantity = ltoc.AllianceBonusQuantity;

			GameObject itemGO = ServiceLocator.ResourceCache.FetchPrefabFromDisk("LTOPopupItem");
			LTODetailsItem detailsItem = itemGO.GetComponent<LTODetailsItem>();
			detailsItem.Setup(allianceItem);

			itemGO.transform.parent = AllianceBonusPanel.transform;
			itemGO.transform.localScale = Vector3.one;
			itemGO.transform.localPosition = new Vector3(0, 73, 0);
			// The description is only rewritten when both localization keys exist, giving desc1 +
			// " 50 " + resource name + " " + desc2 for a quantity of 50; otherwise the label keeps
			// its prefab text.
			if(JB.HasKey("lto_alliance_desc1","General") && JB.HasKey("lto_alliance_desc2","General"))
				AlliancePanelDesc.text = JB.Loc ( "lto_alliance_desc1","General" ) + " " + ltoc.AllianceBonusQuantity.ToString() +" "+ JB.Loc ( ltoc.AllianceBonusEntityTemplateId,"Resources" ) +" "+ JB.Loc ( "lto_alliance_desc2","General") ;

		}
		else
		{
			AllianceBonusPanel.SetActive(false);
		}

	}

	public void OnPurchaseClicked()
	{
		// OnPurchaseComplete is passed as the completion callback; nothing in this class calls it
		// directly.
		ServiceLocator.LtoManager.BeginPurchaseLTO(Offer,"LTO",Offer.GetEntityTemplateId(),OnPurchaseComplete);
	}

	public void OnPurchaseComplete()
	{
		ServiceLocator.SoundManager.PlayClip("GM_purchase_gems_02");
		float timeOffset = 0.0f;
		foreach(LimitedTimeOfferComponent.LTOBundledItem bundleItem in Offer.Contents)
		{
			// Only premium currency and builders are granted to the player here and shown as "+N".
			// Every other id gets the localized inbox_defer message with N as its item parameter,
			// and no grant.
			string eId = bundleItem.EntityTemplateId;
			double units = System.Convert.ToDouble(bundleItem.Quantity);
			string message = JB.LocWithParams("inbox_defer", Hash.Create("item", units.ToString("N0")));
			if (eId == "e_resource_premium")
			{
				GameState.Player.GrantResource(eId,units);
				ServiceLocator.UIManager.ShowFlyupTextForResource("+" + units.ToString("N0"), new Color(1,1,1), eId, timeOffset);
			}
			else if (eId == "e_resource_builders")
			{
				GameState.Player.GrantResource(eId,units);
				ServiceLocator.UIManager.ShowFlyupTextForResource("+" + units.ToString("N0"), new Color(1,1,1), eId, timeOffset);
			}
			else if (eId == "e_resource_coin")
			{
				ServiceLocator.UIManager.ShowFlyupTextForResource(message, new Color(1.0f, 0.9098039f, 0.1764706f), eId, timeOffset);
			}
			else if (eId == "e_resource_food")
			{
				ServiceLocator.UIManager.ShowFlyupTextForResource(message, new Color(0.90588236f, 0.69411767f, 0f), eId, timeOffset);
			}
			else if (eId == "e_resource_upgradematerials")
			{
				ServiceLocator.UIManager.ShowFlyupTextForResource(message, new Color(0.16470589f, 0.8156863f, 1f), eId, timeOffset);
			}
			else
			{
				ServiceLocator.UIManager.ShowFlyupTextForResource(message, new Color(1, 1, 1), eId, timeOffset);
			}
			// Each fly-up starts 0.3 s after the previous one, so a three-item bundle shows at 0,
			// 0.3 and 0.6 s.
			timeOffset += 0.3f;
		}
		Close();
	}

	public void UpdateTicker()
	{
		// Unity's overloaded == reports a destroyed component as null, so the chain of one-second
		// timeouts ends here once the popup is gone.
		if(this==null)
		{
			//for some reason... the object has been destroyed!??!? and this loop continues after the object is destroyed... (weird...)
			return;
		}
		string ttl = Offer.TimeLeftLabel;
		if(ttl != string.Empty)
		{
			TimeLeftLabel.gameObject.SetActive(true);
			TimeLeftLabel.text = JB.LocWithParams("time_left_label", Hash.Create("formattedTime", ttl));
		}

		else
		{
			TimeLeftLabel.gameObject.SetActive(false);
		}
		// The next tick is scheduled before the purchasability check, and the popup closes on the
		// first tick where the offer can no longer be bought.
		ServiceLocator.CoroutineEngine.SetTimeout(1f, UpdateTicker);
		if(!Offer.CanBePurchased)
		{
			Close();
		}
	}

}
