/// <summary>
/// Verifies a free item through ShopService, with rewards sent to the inbox and optional extra
/// data; EntityId stays available to the caller.
/// </summary>
public class ValidateRegenItemsTransaction : BaseTransaction {

    public string EntityId;
    public ValidateRegenItemsTransaction(string entityId, object extraData = null) {
        Service = "ShopService";
        Method = "VerifyFreeItem";
        EntityId = entityId;
        Args.Add("everythingToInbox", true);
        Args.Add("entityId", entityId);
        Args.Add("extraData", extraData);

        FlushImmediately = true;
    }
}
