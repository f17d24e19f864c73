/// <summary>
/// Trains the hero one level: the server adds the experience to the next level and takes the
/// materials it costs, as the client already has.
/// </summary>
public class AddHeroXPTransaction : BaseTransaction
{
	public AddHeroXPTransaction(string heroId)
	{
		Service = "HeroService";
		Method = "AddHeroXP";
		Args["heroId"] = heroId;
	}
}
