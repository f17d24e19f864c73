/// <summary>
/// Asks the quest service to rush a quest, optionally auto-completing it in the same request,
/// flushed immediately. Template id, entity id and the auto-complete flag are also kept in
/// protected fields.
/// </summary>
public class QuestRushTransaction : BaseTransaction
{
	protected string entityTemplateId;

	protected string entityId;

	protected bool autoComplete;

	public QuestRushTransaction(string entityTemplateId, string entityId, bool autoComplete, string storageId, string armoryId)
	{
		this.entityTemplateId = entityTemplateId;
		this.entityId = entityId;
		this.autoComplete = autoComplete;
		FlushImmediately = true;
		Service = "QuestService";
		Method = "RushQuest";
		Args["entityTemplateId"] = entityTemplateId;
		Args["entityId"] = entityId;
		Args["autoComplete"] = autoComplete;
		Args["storageId"] = storageId;
		Args["armoryId"] = armoryId;
	}
}
