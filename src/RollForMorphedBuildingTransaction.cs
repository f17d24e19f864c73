/// <summary>
/// Asks MapService to roll a morphed building's result, sending the request at once. A result key
/// in the reply is loaded into ResultBuilding; without that key the field stays unset.
/// </summary>
public class RollForMorphedBuildingTransaction : BaseTransaction {

    public EntityPersistentData ResultBuilding;

    public RollForMorphedBuildingTransaction(string entityId)
        : base() {
        Service = "MapService";
        Method = "RollMorphBuildingResults";
        Args.Add("entityId", entityId);
        FlushImmediately = true;
    }

    public override void onComplete() {
        if (ResultsRaw.ContainsKey("result")) {
            ResultBuilding = EntityPersistentData.LoadFromServer(ResultsRaw.GetSubtree("result"));
        }

        base.onComplete();
    }
}
