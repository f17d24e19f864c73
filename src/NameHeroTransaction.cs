/// <summary>
/// Sends a custom name for one resident of a building to the hero service; the response gets only
/// base handling.
/// </summary>
public class NameHeroTransaction : BaseTransaction
{
	public NameHeroTransaction(string buildingId, string residentId, string customName)
	{
		Service = "HeroService";
		Method = "NameHero";
		Args["buildingId"] = buildingId;
		Args["residentId"] = residentId;
		Args["customName"] = customName;
	}
}
