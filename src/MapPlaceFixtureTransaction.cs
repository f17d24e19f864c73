/// <summary>
/// Asks MapService to place a fixture from a template, with its entity ID, at tileX, tileY.
/// </summary>
public class MapPlaceFixtureTransaction : BaseTransaction {
	public MapPlaceFixtureTransaction(string entityTemplateId, string entityId, int tileX, int tileY) {
		Service = "MapService";
		Method = "PlaceFixture";
		Args["entityTemplateId"] = entityTemplateId;
		Args["entityId"] = entityId;
		Args["tileX"] = tileX;
		Args["tileY"] = tileY;
	}
}
