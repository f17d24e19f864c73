/// <summary>
/// Buys the black market item at the given index, with deferred flushing.
/// </summary>
public class BuyBlackMarketItemTransaction : BaseTransaction
{
    public BuyBlackMarketItemTransaction(int itemIndex)
        : base()
    {
        this.Service = "BlackMarketService";
        this.Method = "BuyBlackMarketItem";
        this.Args["itemIndex"] = itemIndex;
    }
}
