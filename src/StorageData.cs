using System.Collections.Generic;

/// <summary>
/// The entity ids of the heroes housed in a building.
/// </summary>
public class StorageData : BaseComponentPersistentData
{
	public List<string> Residents;

	public void Init()
	{
		Residents = new List<string>();
	}

	public override void LoadPersistentData(Dictionary<string, object> componentData, EntityPersistentData bag)
	{
		Residents = componentData.GetStrings("Residents");
		Data = bag;
	}
}
