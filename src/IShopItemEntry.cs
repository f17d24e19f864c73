/// <summary>
/// An item entry in a shop popup.
/// </summary>
public interface IShopItemEntry
{
	void Init(string entityId, IShopPopup caller);

	void OnStartPurchase(bool skipConfirm = false);
}
