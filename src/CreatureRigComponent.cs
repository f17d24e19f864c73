using UnityEngine;

/// <summary>
/// A rig driven from an entity template alone (set EntityTemplateId, then Init) on an object
/// that JuiceboxCharacterController.LoadCharacter made, for creatures and rigs that no player
/// entity stands behind. Creature rigs have no custom hair.
/// </summary>
public class CreatureRigComponent : RigComponent
{
	public void Init(string idleAnimation, TimeoutHandler onLoadedCallback = null)
	{
		useCustomHair = false;

		EntityPersistentData data = new EntityPersistentData();
		data.EntityTemplateId = EntityTemplateId;
		data.EntityId = System.Guid.NewGuid().ToString();
		data.Initialize(ServiceLocator.EntityTemplates.getEntityTemplateByName(EntityTemplateId, false));

		Init(data, idleAnimation, onLoadedCallback);
	}
}
