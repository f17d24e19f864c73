/// <summary>
/// Tells the IAP service that an offer template was viewed, and sets LastLTOOffered on
/// construction, before any response arrives.
/// </summary>
public class RecordLTOViewTransaction : BaseTransaction
{
	public RecordLTOViewTransaction(string entityTemplateId)
	{
		Service = "IapService";
		Method = "RecordLTOViewed";
		Args["entityTemplateId"] = entityTemplateId;
		GameState.Player.LastLTOOffered = entityTemplateId;
	}
}
