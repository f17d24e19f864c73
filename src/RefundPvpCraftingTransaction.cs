/// <summary>
/// Asks PvpService to refund a PvP crafting job, sending craftEtId under the key craftId.
/// </summary>
public class RefundPvpCraftingTransaction : BaseTransaction {

    public RefundPvpCraftingTransaction(string buildingId, string craftEtId) : base() {

        Service = "PvpService";
        Method = "RefundPvpCrafting";

        Args.Add("buildingId", buildingId);
        Args.Add("craftId", craftEtId);
    }
}
