/// <summary>
/// The black market popup as its offer cards see it.
/// </summary>
public interface IBlackMarketItem
{
	void AttemptBuyItem(string offerIndex, string itemEtID, string costResourceName, double itemCost);
}
