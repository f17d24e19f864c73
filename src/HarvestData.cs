using System.Collections.Generic;

/// <summary>
/// When a harvesting building was last collected, in server seconds.
/// </summary>
public class HarvestData : BaseComponentPersistentData
{
	public double LastHarvestTime;

	public override void LoadPersistentData(Dictionary<string, object> componentData, EntityPersistentData bag)
	{
		LastHarvestTime = componentData.SafeGetDouble("LastHarvestTime", 0);
		Data = bag;
	}
}
