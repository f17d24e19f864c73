/// <summary>
/// Asks MapService to excavate the map fixture with the given entity ID.
/// </summary>
public class ExcavateFixtureTransaction : BaseTransaction {
	public ExcavateFixtureTransaction(string entityId) {
		Service = "MapService";
		Method = "ExcavateFixture";
		Args["entityId"] = entityId;
	}
}
