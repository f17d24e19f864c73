/// <summary>
/// Asks GuildService to store the given hero in the given guild.
/// </summary>
public class GuildHeroStoreTransaction : BaseTransaction {
	public GuildHeroStoreTransaction(string guildId, string heroId) {
		Service = "GuildService";
		Method = "StoreGuildHero";
		Args["guildId"] = guildId;
		Args["heroId"] = heroId;
		FlushImmediately = true;
	}
}
