using UnityEngine;

/// <summary>
/// Inn info popup: how many heroes the inn holds, and how many are in it now.
/// </summary>
public class InnInfoPopup : InfoPopup
{
	public override void Init(string entityId, GameObject entityTemplate, EntityPersistentData persistentData)
	{
		base.Init(entityId, entityTemplate, persistentData);
		ProcessingComponent processing = entityTemplate.GetComponent<ProcessingComponent>();
		capacityValue = processing.Capacity;
		Capacity.text = JB.LocWithParams("info_inn_capacity", "Buildings", Hash.Create("number", capacityValue.ToString("N0")));
		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
