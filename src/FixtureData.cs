using System.Collections.Generic;

/// <summary>
/// Where a fixture stands on the map: its tile (XPos, YPos) and the drawing offset within it.
/// </summary>
public class FixtureData : BaseComponentPersistentData
{
	public int XPos;
	public int YPos;
	public float XTileOffset;
	public float YTileOffset;

	public override void LoadPersistentData(Dictionary<string, object> componentData, EntityPersistentData bag)
	{
		XPos = componentData.SafeGetInt("XPos", 0);
		YPos = componentData.SafeGetInt("YPos", 0);
		XTileOffset = (float)componentData.SafeGetDouble("XTileOffset", 0);
		YTileOffset = (float)componentData.SafeGetDouble("YTileOffset", 0);
		Data = bag;
	}
}
