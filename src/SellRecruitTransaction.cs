/// <summary>
/// Asks HeroService to sell the recruit with the given resident id from a building.
/// </summary>
public class SellRecruitTransaction : BaseTransaction {
    public SellRecruitTransaction(string buildingId, string residentId) : base() {
        Service = "HeroService";
        Method = "SellRecruit";
        Args.Add("buildingId", buildingId);
        Args.Add("residentId", residentId);
    }
}
