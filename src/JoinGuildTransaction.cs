/*
 * Asks GuildService to join a guild. When joinSuccess is present it records that flag and stores
 * the result text in ErrorMessage; a result of OK loads the reply's guild, without a roster, as
 * the player's guild and sets GuildMembership to the player's own member entry.
 */
using System;

public class JoinGuildTransaction : BaseTransaction {
	public bool JoinSuccess;
	public string GuildId;
	public string GuildName;
	public string ErrorMessage;
	public Guild Guild;

	public JoinGuildTransaction(string guildId, string guildName) {
		Service = "GuildService";
		Method = "JoinGuild";
		Args["guildId"] = guildId;
		GuildId = guildId;
		GuildName = guildName;
		FlushImmediately = true;
	}
	
	public override void onComplete() {
		if (ResultsRaw.ContainsKey("joinSuccess")) {
			JoinSuccess = Convert.ToBoolean(ResultsRaw["joinSuccess"]);
			ErrorMessage = ResultsRaw["result"] as string;
			if (ErrorMessage == "OK") {
				GameState.Player.Guild = new Guild();
				GameState.Player.Guild.loadFromServerData(ResultsRaw.GetSubtree("guild"), null);
				GameState.Player.GuildMembership = GameState.Player.Guild.GetGuildMember(GameState.Authentication.PlatformUserId);
			}
		} else {
			JoinSuccess = false;
		}
	}
}
