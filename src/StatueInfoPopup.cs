using UnityEngine;

/// <summary>
/// Statue info popup: the statue's name and the buffs it gives now.
/// </summary>
public class StatueInfoPopup : InfoPopup
{
	public override void Init(string entityId, GameObject entityTemplate, EntityPersistentData persistentData)
	{
		base.Init(entityId, entityTemplate, persistentData);
		Title.text = GlobalBuffComponent.DeriveBuildingName(entityTemplate.GetEntityTemplateId());
		Capacity.text = string.Join("\n", ServiceLocator.BuffManager.DescribeActiveBuffs(persistentData).ToArray());
		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
