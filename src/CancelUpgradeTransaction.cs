/// <summary>
/// Asks the map service to cancel the upgrade on a building, sent as entityId.
/// </summary>
public class CancelUpgradeTransaction : BaseTransaction
{
    public CancelUpgradeTransaction(string buildingId)
        : base()
    {
        this.Service = "MapService";
        this.Method = "CancelUpgrade";
        this.Args["entityId"] = buildingId;
    }
}
