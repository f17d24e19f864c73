/// <summary>
/// Asks GuildService to kick a member by user ID; on completion it stores the result, Unknown if
/// absent, marks the event leaderboard dirty and passes itself to the player's guild.
/// </summary>
public class KickGuildMemberTransaction : BaseTransaction {
	public GuildMember Member;
	public string Result = "Unknown";
	
	public KickGuildMemberTransaction(GuildMember member) {
		Service = "GuildService";
		Method = "KickMember";
		Args["playerId"] = member.UserId;
		FlushImmediately = true;
		
		Member = member;
	}
	
	public override void onComplete() {
		if (ResultsRaw.ContainsKey("result")) {
			Result = ResultsRaw["result"] as string;
		}
		ServiceLocator.Guilds.EventLeaderboardDirty = true;
		GameState.Player.Guild.HandleGuildKickResponse(this);
	}
}
