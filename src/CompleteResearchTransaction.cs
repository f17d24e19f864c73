/// <summary>
/// Completes research on a building, sending the research id and whether it was rushed, with no
/// local handling.
/// </summary>
public class CompleteResearchTransaction : BaseTransaction
{
    public CompleteResearchTransaction(string sourceBuildingId, string researchToComplete, bool isRush)
        : base()
    {
        this.Service = "ResearchService";
        this.Method = "CompleteResearch";
        this.Args["buildingId"] = sourceBuildingId;
        this.Args["researchToComplete"] = researchToComplete;
        this.Args["isRush"] = isRush;
    }
    
    public override void onComplete()
    {
    }
}
