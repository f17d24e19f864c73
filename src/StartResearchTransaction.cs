/// <summary>
/// Starts the named research in a building through ResearchService.
/// </summary>
public class StartResearchTransaction : BaseTransaction {

    public StartResearchTransaction(string sourceBuildingId, string researchToStart) : base() {

        Service = "ResearchService";
        Method = "StartResearch";
        Args.Add("buildingId", sourceBuildingId);
        Args.Add("researchToStart", researchToStart);
    }
}
