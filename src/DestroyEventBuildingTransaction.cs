/// <summary>
/// Asks the map service to destroy an event building by entity id.
/// </summary>
public class DestroyEventBuildingTransaction : BaseTransaction
{
    public DestroyEventBuildingTransaction(string entityId)
        : base()
    {
        this.Service = "MapService";
        this.Method = "DestroyEventBuilding";
        this.Args["entityId"] = entityId;
    }
}
