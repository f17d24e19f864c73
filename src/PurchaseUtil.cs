/// <summary>
/// Shared checks for spending premium currency: whether the player has enough, whether the spend
/// is large enough to ask first, and the popup that asks.
/// </summary>
public static class PurchaseUtil
{
	public static bool CanAffordPremiumPurchase(double gemCost)
	{
		return GameState.Player.GetResourceValue(Player.RESOURCE_PREMIUM) >= gemCost;
	}

	/// <summary>
	/// Spends at or above the tuning's ShopConfirmAmount are confirmed first.
	/// </summary>
	public static bool ShouldShowPurchaseConfirmation(double gemCost)
	{
		return gemCost >= MasterTuningComponent.Instance.ShopConfirmAmount;
	}

	/// <summary>
	/// Opens the buy popup priced in premium currency; its buy button runs onConfirmed.
	/// </summary>
	public static void ShowConfirmPremiumSpendPopup(string title, string body, double gemCost, EventDelegate onConfirmed)
	{
		OneButtonPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup", true, false);
		popup.SetupBuy(title, body, gemCost.ToString("N0"), onConfirmed, Player.RESOURCE_PREMIUM);
	}
}
