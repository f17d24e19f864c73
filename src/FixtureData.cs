/// <summary>
/// Where a fixture stands on the map: its tile (XPos, YPos) and the drawing offset within it.
/// </summary>
public class FixtureData : BaseComponentPersistentData
{
	public int XPos;
	public int YPos;
	public float XTileOffset;
	public float YTileOffset;
}
