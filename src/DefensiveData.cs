using System.Collections.Generic;

/// <summary>
/// The entity ids of the heroes posted in a defensive building.
/// </summary>
public class DefensiveData : BaseComponentPersistentData
{
	public List<string> HeroIds = new List<string>();

	public override void LoadPersistentData(Dictionary<string, object> componentData, EntityPersistentData bag)
	{
		HeroIds = new List<string>();
		List<object> ids = componentData.ContainsKey("HeroIds") ? componentData["HeroIds"] as List<object> : null;
		if (ids != null)
		{
			foreach (object id in ids)
			{
				HeroIds.Add(id != null ? id.ToString() : string.Empty);
			}
		}
		Data = bag;
	}
}
