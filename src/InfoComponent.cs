/// <summary>
/// A building with an info panel; IgnoreLevelInKeys shows its name without a level line.
/// </summary>
public class InfoComponent : BaseComponent
{
	public bool IgnoreLevelInKeys;
}
