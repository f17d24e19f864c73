/// <summary>
/// Moves a resident hero from a source building into storage at a destination building through
/// HeroService.
/// </summary>
public class StoreHeroTransaction : BaseTransaction {
    public StoreHeroTransaction(string destBuildingId, string sourceBuildingId, string residentId) : base() {
        Service = "HeroService";
        Method = "StoreHero";
        Args.Add("destBuildingId", destBuildingId);
        Args.Add("sourceBuildingId", sourceBuildingId);
        Args.Add("residentId", residentId);
    }
}
