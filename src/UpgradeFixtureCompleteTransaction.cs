/// <summary>
/// Completes the upgrade of the map fixture with the given entity id.
/// </summary>
public class UpgradeFixtureCompleteTransaction : BaseTransaction {

    public UpgradeFixtureCompleteTransaction(string entityId) : base() {

        Service = "MapService";
        Method = "CompleteUpgradeFixture";
        Args.Add("entityId", entityId);
    }
}
