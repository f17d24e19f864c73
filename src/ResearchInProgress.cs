/// <summary>
/// A research running in a lab: which, since when (server seconds), and the lab's state it
/// belongs to.
/// </summary>
public class ResearchInProgress
{
	public string EntityTemplateId;
	public ResearchComponent Research;
	public int StartedAt;
	public ResearchContainerData Container;

	public bool IsComplete
	{
		get { return ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d >= StartedAt + Research.DurationSeconds; }
	}
}
