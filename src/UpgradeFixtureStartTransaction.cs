/// <summary>
/// Starts upgrading the map fixture with the given entity id.
/// </summary>
public class UpgradeFixtureStartTransaction : BaseTransaction {

    public UpgradeFixtureStartTransaction(string entityId) : base() {

        Service = "MapService";
        Method = "StartUpgradeFixture";
        Args.Add("entityId", entityId);
    }
}
