/// <summary>
/// Asks the map service to complete a morphed building, sending both the new and the old entity
/// ids.
/// </summary>
public class CompleteMorphedBuildingTransaction : BaseTransaction
{
    public EntityPersistentData ResultBuilding;
    public CompleteMorphedBuildingTransaction(string entityId, string oldEntityId)
        : base()
    {
        this.Service = "MapService";
        this.Method = "CompleteMorphBuilding";
        this.Args["entityId"] = entityId;
        this.Args["oldEntityId"] = oldEntityId;
    }

    public override void onComplete()
    {
        base.onComplete();
    }
}
