using System.Collections.Generic;

/// <summary>
/// How much of a resource an entity (an inventory item) holds.
/// </summary>
public class ResourceData : BaseComponentPersistentData
{
	public double quantity;

	public override void LoadPersistentData(Dictionary<string, object> componentData, EntityPersistentData bag)
	{
		quantity = componentData.SafeGetDouble("quantity", 0);
		Data = bag;
	}
}
