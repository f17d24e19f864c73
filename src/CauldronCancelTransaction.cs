/// <summary>
/// Cancels the cauldron processing on an entity, with no local handling when the server confirms.
/// </summary>
public class CauldronCancelTransaction : BaseTransaction
{
    public CauldronCancelTransaction(string entityId)
        : base()
    {
        this.Service = "CauldronService";
        this.Method = "CancelProcessing";
        this.Args["entityId"] = entityId;
    }
    
    public override void onComplete()
    {
    }
}
