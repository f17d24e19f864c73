/*
 * Rushes the listed PvP crafting jobs in a building; targetItemEtId is an empty string when the
 * caller leaves it out.
 */
using System.Collections.Generic;

public class RushPvpCraftingTransaction : BaseTransaction {

    public RushPvpCraftingTransaction(string buildingId, List<string> ids, string targetItemEtId = "") : base() {

		Service = "PvpService";
		Method = "RushPvpCrafting";

		Args.Add("buildingId", buildingId);
		Args.Add("craftIds", ids);
		Args.Add("targetItemEtId", targetItemEtId);
    }
}
