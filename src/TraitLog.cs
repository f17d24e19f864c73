/// <summary>
/// One trait (ability) fired in combat: by which entry, which trait, and at which combat step.
/// </summary>
public class TraitLog
{
	public string EntityId;
	public string TraitEntityTemplateId;
	public int Step;

	public TraitLog()
	{
	}
}
