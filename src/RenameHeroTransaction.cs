/// <summary>
/// Sends a hero id and its new custom name to HeroService.
/// </summary>
public class RenameHeroTransaction : BaseTransaction {
    public RenameHeroTransaction(string heroId, string customName) : base() {
        Service = "HeroService";
        Method = "RenameHero";
        Args.Add("heroId", heroId);
        Args.Add("customName", customName);
    }
}
