/*
 * Searches GuildService for guilds by name and builds a GuildDigest from each result entry;
 * GuildFound is true when at least one was built.
 */
using System.Collections.Generic;

public class GuildSearchTransaction : BaseTransaction {
	public string SearchValue;
	public bool GuildFound;
	public List<GuildDigest> Guilds;

	public GuildSearchTransaction(string nameToSearchFor) {
		SearchValue = nameToSearchFor;
		Service = "GuildService";
		Method = "FindGuildByName";
		Args["name"] = nameToSearchFor;
		FlushImmediately = true;
	}

	public override void onComplete() {
		// Guilds is a fresh list on every completion, empty when the reply has no results key, so
		// callers need no null check.
		Guilds = new List<GuildDigest>();
		if (ResultsRaw.ContainsKey("results")) {
			List<object> guildsRaw = ResultsRaw["results"] as List<object>;
			foreach (object guildRaw in guildsRaw) {
				GuildDigest guild = new GuildDigest();
				guild.loadFromServerData(guildRaw as Dictionary<string, object>);
				Guilds.Add(guild);
			}
		}

		GuildFound = Guilds.Count > 0;
	}
}
