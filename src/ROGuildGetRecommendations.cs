/*
 * Requests recommended guilds from the guild service and parses each dictionary in the results
 * list into a GuildDigest keyed by GuildId.
 */
using System.Collections.Generic;

public class ROGuildGetRecommendations : BaseTransaction
{
	public Dictionary<string, GuildDigest> LoadedResults;

	public ROGuildGetRecommendations()
	{
		Service = "GuildService";
		Method = "GetRecommendedGuilds";
		FlushImmediately = true;
	}

	public override void onComplete()
	{
		int num = 0;
		// Assigned before the reply is checked, so callers get an empty map, not null, when
		// results are missing. A repeated GuildId keeps the last digest.
		LoadedResults = new Dictionary<string, GuildDigest>();
		if (ResultsRaw != null && ResultsRaw.ContainsKey("results"))
		{
			List<object> list = ResultsRaw["results"] as List<object>;
			if (list != null)
			{
				foreach (object item in list)
				{
					Dictionary<string, object> dictionary = item as Dictionary<string, object>;
					if (dictionary != null)
					{
						GuildDigest guildDigest = new GuildDigest();
						guildDigest.loadFromServerData(dictionary);
						LoadedResults[guildDigest.GuildId] = guildDigest;
						num++;
					}
				}
			}
		}
	}
}
