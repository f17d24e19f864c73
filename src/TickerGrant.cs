/// <summary>
/// Sets the ticker to now plus RandomRange[0], uses that as the notification time unless the length
/// isn't positive, then reschedules local notifications.
/// </summary>
public class TickerGrant
{
	public TickerGrant()
	{
	}

	public static void Grant( Grant grant )
	{
		double now = ServiceLocator.time.gameTime;

		double timerLength = grant.RandomRange[ 0 ];
		double futureTime = now + timerLength;
		GameState.Player.Tickers[ grant.EntityTemplateId ] = futureTime;
		GameState.Player.Notifs[ grant.EntityTemplateId ] = timerLength > 0 ? futureTime : 0;

		ServiceLocator.LocalNotifManager.ScheduleAllNotifs();
	}
}
