/// <summary>
/// Starts crafting qty items of a craft template in a PvP building.
/// </summary>
public class StartPvpCraftingTransaction : BaseTransaction {

    public StartPvpCraftingTransaction(string buildingId, string craftEtId, int qty) : base() {

		Service = "PvpService";
		Method = "StartPvpCrafting";

		Args.Add("buildingId", buildingId);
		Args.Add("craftId", craftEtId);
		Args.Add("craftQty", qty);
    }
}
