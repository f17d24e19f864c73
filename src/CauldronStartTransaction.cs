/// <summary>
/// Starts the cauldron on an entity producing the given id. The second argument is sent under the
/// key producing.
/// </summary>
public class CauldronStartTransaction : BaseTransaction
{
    public CauldronStartTransaction(string entityId, string producingId)
        : base()
    {
        this.Service = "CauldronService";
        this.Method = "StartProcessing";
        this.Args["entityId"] = entityId;
        this.Args["producing"] = producingId;
    }
    
    public override void onComplete()
    {
    }
}
