/*
 * A popup offering to trade one resource for another. Init fills in the localized title, body and
 * quantities, loads both resource icons asynchronously, and reports itself ready to the UI
 * manager. OnPurchase then either opens the out-of-resource flow for the shortfall or executes the
 * offer, runs the success delegate and closes.
 */
using System.Collections.Generic;
using UnityEngine;

public class CurrencyExchangePopupBehaviour : PopupBehavior
{
	protected CurrencyExchangeOffer offer;
	protected EventDelegate SuccessDelegate;
	public GameObject ResourceToBuyIconRoot;
	public UILabel ResourceToBuyQuantity;
	public GameObject ResourceToBuyWithIconRoot;
	public UILabel ResourceToBuyWithQuantityLabel;
	public UILabel TitleLabel;
	public UILabel BodyLabel;
	protected bool DidPurchase = false;
	
	public void Init( CurrencyExchangeOffer offer, EventDelegate successDel )
	{
		this.offer = offer;
		SuccessDelegate = successDel;

		TitleLabel.text = JB.LocWithParams( "currency_exchange_title", Hash.Create("targetResourceName", JB.Loc( offer.CurrencyToBuy, "Resources" ) ) );
		BodyLabel.text = JB.LocWithParams( "currency_exchange_body", Hash.Create("sourceResourceName", JB.Loc( offer.CurrencyToBuyWith, "Resources" ), "targetResourceName", JB.Loc( offer.CurrencyToBuy, "Resources" ) ) );

		// N0 formatting adds group separators and drops decimals.
		ResourceToBuyQuantity.text = offer.CurrencyToBuyQuantity.ToString("N0");
		ResourceToBuyWithQuantityLabel.text = offer.CurrencyToBuyWithQuantity.ToString("N0");

		GameObject resourceTemplateToBuy = ServiceLocator.EntityTemplates.getEntityTemplateByName(offer.CurrencyToBuy, false);
		AssetComponent assetComponentToBuy = resourceTemplateToBuy.GetComponent<AssetComponent>();
		ServiceLocator.ResourceCache.Create( assetComponentToBuy.FramedIcon, ResourceToBuyIconRoot, (GameObject icon) =>
		{
			if( icon != null )
			{
				ResourceToBuyIconRoot.AddChild(icon);
				icon.transform.localPosition = new Vector3(125f, 6f, 0);
				icon.transform.localScale = Vector3.one;
				// Drawn one depth above the quantity label so the icon is not hidden behind it.
				icon.GetComponent<UIWidget>().depth = ResourceToBuyQuantity.GetComponent<UIWidget>().depth + 1;
			}
		}, false);

		GameObject resourceTemplateToBuyWith = ServiceLocator.EntityTemplates.getEntityTemplateByName(offer.CurrencyToBuyWith, false);
		AssetComponent assetComponentToBuyWith = resourceTemplateToBuyWith.GetComponent<AssetComponent>();
		ServiceLocator.ResourceCache.Create( assetComponentToBuyWith.Icon, ResourceToBuyWithIconRoot, (GameObject icon) =>
		{
			if( icon != null )
			{
				ResourceToBuyWithIconRoot.AddChild(icon);
				icon.transform.localPosition = Vector3.zero;
				icon.transform.localScale = Vector3.one;
				icon.GetComponent<UIWidget>().depth = ResourceToBuyWithQuantityLabel.GetComponent<UIWidget>().depth + 1;
			}
		}, false);

		ServiceLocator.UIManager.OnPopupReady( this );
	}
	
	public void OnPurchase()
	{
		int quantity = offer.CurrencyToBuyWithQuantity;
		string resourceName = offer.CurrencyToBuyWith;
		// The resource value is cast to int, which truncates it. Example: a cost of 50 against a
		// balance of 30 gives a difference of 20.
		int difference = quantity - (int)GameState.Player.GetResourceValue(resourceName);
		if( difference > 0 )
		{
			Dictionary<string, int> costs = new Dictionary<string, int>();
			costs[resourceName] = difference;
			// Only the missing amount is passed. This popup and the method name OnPurchase are
			// handed along with it.
			ServiceLocator.UIManager.ShowOutOfResource( costs, "exchange", offer.CurrencyToBuy, this, "OnPurchase", null, false);
		}
		else
		{
			// The offer is executed before the success delegate runs, and the popup closes only
			// after both.
			offer.Execute();
			if( SuccessDelegate != null )
			{
				SuccessDelegate.Execute();
			}
			Close();
		}
	}
}
