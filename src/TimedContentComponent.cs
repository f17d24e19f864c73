/// <summary>
/// The window (server seconds) in which timed content is live.
/// </summary>
public class TimedContentComponent : BaseComponent
{
	public double StartTime;
	public double EndTime;
}
