/// <summary>
/// An entity that levels up; on an instance, CurrentLevel is the level its LevelUp data holds.
/// </summary>
public class LevelUpComponent : BaseComponent
{
	public int CurrentLevel
	{
		get
		{
			JuiceboxGameObjectComponent jgoc = gameObject.GetComponent<JuiceboxGameObjectComponent>();
			if (jgoc == null || jgoc.Data == null || jgoc.Data.LevelUp == null)
			{
				return 0;
			}
			return jgoc.Data.LevelUp.currentLevel;
		}
	}
}
