/// <summary>
/// Asks the map service to place a fixture of a given template, under a given entity id, at tile
/// coordinates. It keeps the default deferred flush.
/// </summary>
public class AdminMapPlaceFixtureTransaction : BaseTransaction
{
    public AdminMapPlaceFixtureTransaction(string entityTemplateId, string entityId, int tileX, int tileY)
        : base()
    {
        Service = "MapService";
        Method = "PlaceFixtureAdmin";
        Args["entityTemplateId"] = entityTemplateId;
        Args["entityId"] = entityId;
        Args["tileX"] = tileX;
        Args["tileY"] = tileY;
    }
}
