/// <summary>
/// The event black market popup as its offer cards see it.
/// </summary>
public interface IBlackMarketEventItem
{
	void AttemptBuyItem(BlackMarketEventItem itemCard, int itemIndex, string itemEtID, double itemQuantity, RequirementSet purchaseRequirements);
}
