using System.Collections.Generic;

/// <summary>
/// The level an entity has reached.
/// </summary>
public class LevelUpData : BaseComponentPersistentData
{
	public int currentLevel;

	public override void LoadPersistentData(Dictionary<string, object> componentData, EntityPersistentData bag)
	{
		currentLevel = componentData.SafeGetInt("currentLevel", 0);
		Data = bag;
	}
}
