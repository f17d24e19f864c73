/*
 * Requests an opponent's data from the PvP service and parses each entry of the matches subtree
 * into a GuildDigest, stored in LoadedResults by GuildId.
 */
using System.Collections.Generic;

public class ROGetPvpOpponentInfoTransaction : BaseTransaction
{
	public Dictionary<string, GuildDigest> LoadedResults;

	public ROGetPvpOpponentInfoTransaction(string opponentId)
	{
		Service = "PvpService";
		Method = "GetOpponentData";
		Args["opponentId"] = opponentId;
		FlushImmediately = true;
	}

	public override void onComplete()
	{
		if (ResultsRaw != null && ResultsRaw.ContainsKey("matches"))
		{
			// LoadedResults stays null when the reply is null or has no matches. Non-dictionary
			// entries are skipped, and a repeated GuildId keeps the last digest.
			LoadedResults = new Dictionary<string, GuildDigest>();
			Dictionary<string, object> subtree = ResultsRaw.GetSubtree("matches");
			foreach (KeyValuePair<string, object> item in subtree)
			{
				Dictionary<string, object> dictionary = item.Value as Dictionary<string, object>;
				if (dictionary != null)
				{
					GuildDigest guildDigest = new GuildDigest();
					guildDigest.loadFromServerData(dictionary);
					LoadedResults[guildDigest.GuildId] = guildDigest;
				}
			}
		}
	}
}
