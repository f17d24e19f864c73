using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The component every entity carries. On a template it holds the template's identity, read from
/// the top level of the template dictionary ("Name", "Inherits", "Tags", "IsAbstract",
/// "StatsId"); on an entity instance it also holds the instance's EntityPersistentData.
/// </summary>
public class JuiceboxGameObjectComponent : BaseComponent
{
	public string EntityTemplateId;
	public string Inherits;
	public List<string> Tags = new List<string>();
	public bool IsAbstract;
	public string StatsId;

	/// <summary>
	/// The instance's state; null on a template until OnNewEntity or LoadPersistentData runs.
	/// </summary>
	public EntityPersistentData Data;

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		EntityTemplateId = entityName;
		Tags = new List<string>();
		if (componentData == null)
		{
			return;
		}

		Inherits = componentData.SafeGetString("Inherits", null);
		IsAbstract = componentData.SafeGetBool("IsAbstract", false);
		StatsId = componentData.SafeGetString("StatsId", null);

		Tags.AddRange(componentData.GetStrings("Tags"));
	}

	/// <summary>
	/// A new instance gets a fresh entity id and the default state its components call for.
	/// </summary>
	public override void OnNewEntity()
	{
		Data = new EntityPersistentData();
		Data.EntityTemplateId = EntityTemplateId;
		Data.EntityId = Guid.NewGuid().ToString();
		Data.Initialize(gameObject);
	}

	/// <summary>
	/// Takes the server's representation of one entity ("Name", "InstanceId", "PersistentData");
	/// blocks the server left out get their defaults.
	/// </summary>
	public void LoadPersistentData(Dictionary<string, object> data)
	{
		Data = EntityPersistentData.LoadFromServer(data);
		Data.Initialize(gameObject);
	}

	/// <summary>
	/// An entity can be tapped on the map when one of its components has an interaction.
	/// </summary>
	public bool IsInteractive()
	{
		foreach (BaseComponent component in gameObject.GetComponents<BaseComponent>())
		{
			if (component != null && InteractionRegistry.GetInteraction(component.GetType()) != null)
			{
				return true;
			}
		}
		return false;
	}
}
