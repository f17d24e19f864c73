using UnityEngine;

/// <summary>
/// Tells the player they lack premium currency; its button opens the shop on the premium tab,
/// passing on where the shortfall came from (source and source id) for the purchase stats.
/// </summary>
public class OutOfPremiumPopup : OneButtonPopup
{
	public const string PREMIUM_SHOP_CATEGORY = "Gems";

	protected string Source = string.Empty;

	protected string SourceId = string.Empty;

	public void Setup(string header, string body, string buttonText, string source = "", string sourceId = "", bool showCloseButton = true)
	{
		Source = source ?? string.Empty;
		SourceId = sourceId ?? string.Empty;
		base.Setup(header, body, buttonText, null, null, showCloseButton);
	}

	public override void Confirm()
	{
		RefocusOnBuilding = false;
		Close();
		ShopPopup shopPopup = ServiceLocator.UIManager.OpenPopupImmediate<ShopPopup>("ShopPopup", true, false);
		shopPopup.Setup(ServiceLocator.UIManager.TownHUD, string.Empty, PREMIUM_SHOP_CATEGORY, new object[]
		{
			Source,
			SourceId
		});
	}
}
