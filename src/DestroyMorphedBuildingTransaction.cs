/// <summary>
/// Asks the map service to destroy a morphed building by entity id, with deferred flushing.
/// </summary>
public class DestroyMorphedBuildingTransaction : BaseTransaction
{
    public EntityPersistentData ResultBuilding;

    public DestroyMorphedBuildingTransaction(string entityId)
        : base()
    {
        this.Service = "MapService";
        this.Method = "DestroyMorphedBuilding";
        this.Args["entityId"] = entityId;
    }

    public override void onComplete()
    {
        base.onComplete();
    }
}
