/// <summary>
/// Verifies a shop purchase, asks for every reward to go to the inbox and passes optional extra
/// data; EntityId stays available to the caller.
/// </summary>
public class ValidatePurchaseTransaction : BaseTransaction {

    public string EntityId;
    public ValidatePurchaseTransaction(string entityId, object extraData = null) {
        Service = "ShopService";
        Method = "VerifyPurchase";
        EntityId = entityId;
        Args.Add("everythingToInbox", true);
        Args.Add("entityId", entityId);
        Args.Add("extraData", extraData);

        FlushImmediately = true;
    }
}
