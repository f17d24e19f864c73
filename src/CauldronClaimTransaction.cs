/// <summary>
/// Claims the finished cauldron processing on an entity, with no local handling when the server
/// confirms.
/// </summary>
public class CauldronClaimTransaction : BaseTransaction
{
    public CauldronClaimTransaction(string entityId)
        : base()
    {
        this.Service = "CauldronService";
        this.Method = "ClaimProcessing";
        this.Args["entityId"] = entityId;
    }
    
    public override void onComplete()
    {
    }
}
