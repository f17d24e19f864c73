using UnityEngine;

/// <summary>
/// Event building info popup: the buffs its current stage gives.
/// </summary>
public class EventStateInfoPopup : InfoPopup
{
	public override void Init(string entityId, GameObject entityTemplate, EntityPersistentData persistentData)
	{
		base.Init(entityId, entityTemplate, persistentData);
		Description.text = string.Join("\n\n", ServiceLocator.BuffManager.DescribeBuffsUsingLocKeys(entityTemplate.GetEntityTemplateId()).ToArray());
		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
