/// <summary>
/// Crafts one resource by template id through the user service, with no local handling.
/// </summary>
public class CraftResourceTransaction : BaseTransaction
{
    public CraftResourceTransaction(string entityTemplateId)
        : base()
    {
        this.Service = "UserService";
        this.Method = "CraftResource";
        this.Args["resource"] = entityTemplateId;
    }

    public override void onComplete()
    {
    }
}
