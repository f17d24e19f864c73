/// <summary>
/// Rushes a map fixture's upgrade; instant is sent as false unless the caller passes true.
/// </summary>
public class UpgradeFixtureRushTransaction : BaseTransaction
{

    public UpgradeFixtureRushTransaction(string entityId, bool instant = false)
        : base() {
        Service = "MapService";
        Method = "RushUpgradeFixture";
        Args.Add("entityId", entityId);
        Args.Add("instant", instant);
    }
}
