/// <summary>
/// Claims a treasure chest inbox message and turns the response into shop purchase results.
/// </summary>
public class ClaimTreasureChestInboxTransaction : BaseTransaction
{
    public string EntityTemplateId;

    public ShopPurchaseResults PurchaseResults;

    public ClaimTreasureChestInboxTransaction(string entityTemplateId, string messageId)
        : base()
    {
        // The template id is kept locally and not sent. It is needed later to read the chest's
        // response.
        this.EntityTemplateId = entityTemplateId;
        this.Service = "UserService";
        this.Method = "ClaimTreasureChestInboxItem";
        this.Args["messageId"] = messageId;
    }

    public override void onComplete()
    {
        // This runs before base.onComplete and before SuccessCallback, so callbacks can read
        // PurchaseResults.
        PurchaseResults = ServiceLocator.ShopManager.GeneratePurchaseResults(EntityTemplateId, ResultsRaw);
        base.onComplete();
    }
}
