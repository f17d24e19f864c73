/// <summary>
/// Rushes the cauldron processing on an entity, with no local handling on success.
/// </summary>
public class CauldronRushTransaction : BaseTransaction
{
    public CauldronRushTransaction(string entityId)
        : base()
    {
        this.Service = "CauldronService";
        this.Method = "RushProcessing";
        this.Args["entityId"] = entityId;
    }
    
    public override void onComplete()
    {
    }
}
