/// <summary>
/// Asks the map service to bless the fixture with the given entity id.
/// </summary>
public class BlessFixtureTransaction : BaseTransaction
{
    public BlessFixtureTransaction(string entityId)
        : base()
    {
        this.Service = "MapService";
        this.Method = "BlessFixture";
        this.Args["entityId"] = entityId;
    }
}
