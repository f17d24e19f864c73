/// <summary>
/// Asks HarvestService to harvest the entity with this ID.
/// </summary>
public class HarvestTransaction : BaseTransaction {
	public HarvestTransaction(string entityId) {
		Service = "HarvestService";
		Method = "Harvest";
		Args["entityId"] = entityId;
	}

	public override void onComplete() {
	}
}
