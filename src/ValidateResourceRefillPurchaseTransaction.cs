/// <summary>
/// Verifies a resource refill purchase for the entity, keeps EntityId public, and flushes
/// immediately.
/// </summary>
public class ValidateResourceRefillPurchaseTransaction : BaseTransaction {

    public string EntityId;
    public ValidateResourceRefillPurchaseTransaction(string entityId) {
        Service = "ShopService";
        Method = "VerifyResourceRefillPurchase";
        EntityId = entityId;
        Args.Add("entityId", entityId);

        FlushImmediately = true;
    }
}
