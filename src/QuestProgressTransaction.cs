/// <summary>
/// Registers progress on one quest task with the quest service. onComplete is empty, so the
/// response is ignored and base handling is skipped.
/// </summary>
public class QuestProgressTransaction : BaseTransaction
{
	public QuestProgressTransaction(string entityTemplateId, string entityId, string task)
	{
		Service = "QuestService";
		Method = "RegisterProgress";
		Args["entityTemplateId"] = entityTemplateId;
		Args["entityId"] = entityId;
		Args["task"] = task;
	}

	public override void onComplete()
	{
	}
}
