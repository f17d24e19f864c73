/// <summary>
/// Tells the server the player took the hero that finished processing in the building into the
/// roster; the client has already moved it.
/// </summary>
public class AcceptHeroTransaction : BaseTransaction
{
	public AcceptHeroTransaction(string buildingId, string residentId) : base()
	{
		Service = "HeroService";
		Method = "AcceptHero";
		Args.Add("buildingId", buildingId);
		Args.Add("residentId", residentId);
	}
}
