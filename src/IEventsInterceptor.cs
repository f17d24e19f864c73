/// <summary>
/// A shop entry with a tooltip the shop hides on touch.
/// </summary>
public interface IEventsInterceptor
{
	void HideTooltip();
}
