/// <summary>
/// Tells the guild service to update the player's guild presence, flushed immediately, and ignores
/// the response.
/// </summary>
public class ROGuildUpdatePresenceTransaction : BaseTransaction
{
	public ROGuildUpdatePresenceTransaction()
	{
		Service = "GuildService";
		Method = "UpdateGuildPresence";
		FlushImmediately = true;
	}

	public override void onComplete()
	{
	}
}
