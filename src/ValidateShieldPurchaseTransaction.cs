/// <summary>
/// Verifies a shield purchase for the entity and flushes the request immediately.
/// </summary>
public class ValidateShieldPurchaseTransaction : BaseTransaction {

    public string EntityId;
    public ValidateShieldPurchaseTransaction(string entityId) {
        Service = "ShopService";
        Method = "VerifyShieldPurchase";
        EntityId = entityId;
        Args.Add("entityId", entityId);

        FlushImmediately = true;
    }
}
