/// <summary>
/// A subscription product: it runs Duration seconds and its reward can be claimed every Interval
/// seconds, counted from the start of the day when SyncToStartOfDay.
/// </summary>
public class SubscriptionComponent : BaseComponent
{
	public double Duration;
	public double Interval;
	public bool SyncToStartOfDay;
}
