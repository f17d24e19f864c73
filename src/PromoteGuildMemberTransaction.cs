/// <summary>
/// Asks the guild service to promote a member, then hands itself to the player's guild. The guild
/// reads Result, which holds the server's result string or "Unknown".
/// </summary>
public class PromoteGuildMemberTransaction : BaseTransaction
{
	public GuildMember Member;

	public string Result = "Unknown";

	public PromoteGuildMemberTransaction(GuildMember member)
	{
		Service = "GuildService";
		Method = "PromoteMember";
		Args["playerId"] = member.UserId;
		FlushImmediately = true;
		Member = member;
	}

	public override void onComplete()
	{
		if (ResultsRaw.ContainsKey("result"))
		{
			// Becomes null if the result value is not a string.
			Result = ResultsRaw["result"] as string;
		}
		GameState.Player.Guild.HandleGuildPromoteResponse(this);
	}
}
