/// <summary>
/// Asks the map service to destroy a building by entity id, with deferred flushing.
/// </summary>
public class DestroyBuildingTransaction : BaseTransaction
{
    public DestroyBuildingTransaction(string entityId)
        : base()
    {
        this.Service = "MapService";
        this.Method = "DestroyBuilding";
        this.Args["entityId"] = entityId;
    }

    public override void onComplete()
    {
        base.onComplete();
    }
}
