/// <summary>
/// The level an entity has reached.
/// </summary>
public class LevelUpData : BaseComponentPersistentData
{
	public int currentLevel;
}
