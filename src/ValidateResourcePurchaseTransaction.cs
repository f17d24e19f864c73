/// <summary>
/// Verifies a resource purchase of the given amount, keeps EntityId public for the caller, and
/// flushes at once.
/// </summary>
public class ValidateResourcePurchaseTransaction : BaseTransaction {

    public string EntityId;
    public ValidateResourcePurchaseTransaction(string entityId, double amount) {
        Service = "ShopService";
        Method = "VerifyResourcePurchase";
        EntityId = entityId;
        Args.Add("entityId", entityId);
        Args.Add("amount", amount);

        FlushImmediately = true;
    }
}
