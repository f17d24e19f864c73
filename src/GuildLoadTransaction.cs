/// <summary>
/// Loads a guild by ID from GuildService, telling the server whether it is the player's own guild.
/// A reply with both guildFound and guild builds a Guild from the guild and roster subtrees and, if
/// it matches the player's guild ID, replaces GameState.Player.Guild; otherwise GuildFound is
/// false.
/// </summary>
public class GuildLoadTransaction : BaseTransaction {
	public bool GuildFound;
	public Guild GuildLoaded;
	public string GuildId;
	
	public GuildLoadTransaction(string guildId) {
		Service = "GuildService";
		Method = "FindGuildById";
		Args["guildId"] = guildId;
		
		bool isMyGuild = false;
		if (GameState.Player.Guild != null && GameState.Player.Guild.GuildId == guildId) {
			isMyGuild = true;
		}

		Args ["myGuild"] = isMyGuild;
		GuildId = guildId;
		FlushImmediately = true;
	}
	
	public override void onComplete() {
		if (ResultsRaw.ContainsKey("guildFound") && ResultsRaw.ContainsKey("guild")) {
			GuildFound = true;
			GuildLoaded = new Guild();
			GuildLoaded.loadFromServerData(ResultsRaw.GetSubtree("guild"), ResultsRaw.GetSubtree("roster"));
			if (GameState.Player.Guild != null && GameState.Player.Guild.GuildId == GuildId) {
				GameState.Player.Guild = GuildLoaded;
			}
		} else {
			GuildFound = false;
		}
	}
}
