/// <summary>
/// Asks GuildService to change one guild resource by delta, sending the request immediately.
/// </summary>
public class UpdateGuildInventoryTransaction : BaseTransaction {

	public UpdateGuildInventoryTransaction(string resourceId, int delta) : base() {
        Service = "GuildService";
		Method = "updateGuildInventory";
        Args.Add("resourceId", resourceId);
        Args.Add("delta", delta);

        FlushImmediately = true;
	}

	public override void onComplete() {
		if (ResultsRaw.ContainsKey("result")) {
			string status = ResultsRaw["result"] as string;
			if (status == "OK" && ResultsRaw.ContainsKey("guild") && ResultsRaw.ContainsKey("proposedValue")) {
			}
		}
	}
}
