/// <summary>
/// Asks the quest service to complete a quest immediately, sending template, entity, storage and
/// armory ids. The template and entity ids are also kept in protected fields.
/// </summary>
public class QuestCompleteTransaction : BaseTransaction
{
	protected string entityTemplateId;

	protected string entityId;

	public QuestCompleteTransaction(string entityTemplateId, string entityId, string storageId, string armoryId)
	{
		this.entityTemplateId = entityTemplateId;
		this.entityId = entityId;
		FlushImmediately = true;
		Service = "QuestService";
		Method = "CompleteQuest";
		Args["entityTemplateId"] = entityTemplateId;
		Args["entityId"] = entityId;
		Args["storageId"] = storageId;
		Args["armoryId"] = armoryId;
	}
}
