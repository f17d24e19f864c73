/// <summary>
/// Buys the item at an index from an event's black market, identified by the event's EtID.
/// </summary>
public class BuyBlackMarketEventItemTransaction : BaseTransaction
{
    public BuyBlackMarketEventItemTransaction(string eventEtID, int itemIndex)
        : base()
    {
        this.Service = "BlackMarketEventService";
        this.Method = "BuyBlackMarketEventItem";
        this.Args["EventEtID"] = eventEtID;
        this.Args["ItemIndex"] = itemIndex;
    }
}
