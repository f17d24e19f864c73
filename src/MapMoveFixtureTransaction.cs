/// <summary>
/// Asks MapService to move a fixture by entity ID to coordinates toX, toY.
/// </summary>
public class MapMoveFixtureTransaction : BaseTransaction {
	public MapMoveFixtureTransaction(string entityId, int toX, int toY) {
		Service = "MapService";
		Method = "MoveFixture";
		Args["entityId"] = entityId;
		Args["toX"] = toX;
		Args["toY"] = toY;
	}
}
