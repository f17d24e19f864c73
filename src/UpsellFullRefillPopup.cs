/*
 * Out-of-resource popup variant with full-refill upsell text and a button that opens the Resources
 * shop and closes this popup.
 */
using System.Collections.Generic;

public class UpsellFullRefillPopup : OutOfResourcePopupBehavior
{
	public UILabel UpsellTitleText;

	public UILabel GoToShopButtonText;

	public UILabel UpsellButtonText;

	/// <summary>
	/// This is an overload with an extra upsellDel parameter, not an override; it sets the labels
	/// and then runs the base InitMultiple with the remaining arguments.
	/// </summary>
	public void InitMultiple(System.Collections.Generic.Dictionary<string, int> deltas, string source, string sourceId, EventDelegate successDel, EventDelegate failDel, EventDelegate upsellDel, bool withBuilder = false)
	{
		this.UpsellTitleText.text = JB.Loc("upsell_full_refill_pop_title");
		this.GoToShopButtonText.text = JB.Loc("upsell_pop_button");
		base.InitMultiple(deltas, source, sourceId, successDel, failDel, withBuilder);
	}

	public void GoToShop()
	{
		this.RefocusOnBuilding = false;
		this.OpenResourcesShop();
		base.Close();
	}

	private void OpenResourcesShop()
	{
		ShopPopup shopPopup = ServiceLocator.UIManager.OpenPopupImmediate<ShopPopup>("ShopPopup", true, false);
		shopPopup.Setup(ServiceLocator.UIManager.TownHUD, string.Empty, "Resources", new object[]
		{
			string.Empty,
			string.Empty
		});
	}
}
