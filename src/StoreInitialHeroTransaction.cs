/// <summary>
/// Stores a hero in a destination building, sent as heroId and not as a resident id.
/// </summary>
public class StoreInitialHeroTransaction : BaseTransaction {
    public StoreInitialHeroTransaction(string destBuildingId, string heroId) : base() {
        Service = "HeroService";
        Method = "StoreInitialHero";
        Args.Add("destBuildingId", destBuildingId);
        Args.Add("heroId", heroId);
    }
}
