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
		Residents = new List<string>();
		List<object> residents = componentData.ContainsKey("Residents") ? componentData["Residents"] as List<object> : null;
		if (residents != null)
		{
			foreach (object resident in residents)
			{
				if (resident != null)
				{
					Residents.Add(resident.ToString());
				}
			}
		}
		Data = bag;
	}
}
