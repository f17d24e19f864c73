/// <summary>
/// Moves a resident hero from a source building into processing at a destination building through
/// HeroService.
/// </summary>
public class StartProcessingHeroTransaction : BaseTransaction {
    public StartProcessingHeroTransaction(string destBuildingId, string sourceBuildingId, string residentId) : base() {
        Service = "HeroService";
        Method = "StartProcessingHero";
        Args.Add("destBuildingId", destBuildingId);
        Args.Add("sourceBuildingId", sourceBuildingId);
        Args.Add("residentId", residentId);
    }
}
