/// <summary>
/// An entity that levels up; on an instance, CurrentLevel is the level its LevelUp data holds.
/// </summary>
public class LevelUpComponent : BaseComponent
{
	public int CurrentLevel
	{
		get
		{
			EntityPersistentData data = gameObject.GetData();
			return data != null && data.LevelUp != null ? data.LevelUp.currentLevel : 0;
		}
	}
}
