/// <summary>
/// Asks GuildService to hire a hero from the given guild by hero ID.
/// </summary>
public class GuildHeroHireTransaction : BaseTransaction {
	public GuildHeroHireTransaction(string guildId, string heroId) {
		Service = "GuildService";
		Method = "HireGuildHero";
		Args["guildId"] = guildId;
		Args["heroId"] = heroId;
		FlushImmediately = true;
	}
}
