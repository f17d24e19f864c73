/*
 * Out-of-resource popup variant with upsell title and button text; GoToShop opens the Resources
 * shop and closes this popup.
 */
using System.Collections.Generic;

public class UpsellOORPopup : OutOfResourcePopupBehavior
{
	public UILabel UpsellTitleText;

	public UILabel GoToShopButtonText;

	public UILabel UpsellButtonText;

	/// <summary>
	/// Sets the two labels first, then passes every argument through to the base setup.
	/// </summary>
	public override void InitMultiple(System.Collections.Generic.Dictionary<string, int> deltas, string source, string sourceId, EventDelegate successDel, EventDelegate failDel, bool withBuilder = false)
	{
		this.UpsellTitleText.text = JB.Loc("upsell_pop_title");
		this.GoToShopButtonText.text = JB.Loc("upsell_pop_button");
		base.InitMultiple(deltas, source, sourceId, successDel, failDel, withBuilder);
	}

	public void GoToShop()
	{
		// RefocusOnBuilding is cleared before Close, and the shop is opened before this popup
		// closes.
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
