/// <summary>
/// Rush popup variant that sets upsell title and shop-button text before the base setup, and adds a
/// GoToShop action.
/// </summary>
public class UpsellRushPopup : RushPopup
{
	public UILabel UpsellText;

	public UILabel GoToShopButtonText;

	public UILabel UpsellButtonText;

	public override void Setup(string headerText, string bodyText, string buttonText, UnityEngine.MonoBehaviour target, string callback, int rushTime, RequirementCollection reqs, int rushCost = -1, bool preventFree = false, string building1Name = "", string building2Name = "")
	{
		this.UpsellText.text = JB.Loc("upsell_pop_title");
		this.GoToShopButtonText.text = JB.Loc("upsell_pop_button");
		base.Setup(headerText, bodyText, buttonText, target, callback, rushTime, reqs, rushCost, preventFree, building1Name, building2Name);
	}

	public void GoToShop()
	{
		// RefocusOnBuilding is cleared before the shop opens and before this popup closes.
		this.RefocusOnBuilding = false;
		this.OpenResourcesShop();
		base.Close();
	}

	private void OpenResourcesShop()
	{
		// Opens ShopPopup immediately, set up against the town HUD with "Resources" and empty
		// strings.
		ShopPopup shopPopup = ServiceLocator.UIManager.OpenPopupImmediate<ShopPopup>("ShopPopup", true, false);
		shopPopup.Setup(ServiceLocator.UIManager.TownHUD, string.Empty, "Resources", new object[]
		{
			string.Empty,
			string.Empty
		});
	}
}
