/// <summary>
/// Asks HeroService to sell the given hero.
/// </summary>
public class SellHeroTransaction : BaseTransaction {
    public SellHeroTransaction(string heroId) : base() {
        Service = "HeroService";
        Method = "SellHero";
        Args.Add("heroId", heroId);
    }
}
