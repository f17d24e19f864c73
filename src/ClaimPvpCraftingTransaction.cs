/// <summary>
/// Claims a PvP craft from a building, sending the building id, craft EtId and craft id.
/// </summary>
public class ClaimPvpCraftingTransaction : BaseTransaction
{
	public ClaimPvpCraftingTransaction(string buildingId, string craftEtId, string craftId)
		: base()
	{
		this.Service = "PvpService";
		this.Method = "ClaimPvpCrafting";
		this.Args["buildingId"] = buildingId;
		this.Args["craftEtId"] = craftEtId;
		this.Args["craftId"] = craftId;
	}
}
