using System.Collections.Generic;

/// <summary>
/// Base of the per-instance component state kept in EntityPersistentData and sent by the server
/// under the component's key of "PersistentData". Data links back to the entity's record.
/// </summary>
public class BaseComponentPersistentData
{
	public EntityPersistentData Data;

	/// <summary>
	/// Copies each key that names a public field of a simple type into it and links the record.
	/// Subclasses read their own keys and set Data themselves.
	/// </summary>
	public virtual void LoadPersistentData(Dictionary<string, object> componentData, EntityPersistentData bag)
	{
		if (componentData != null)
		{
			foreach (System.Reflection.FieldInfo field in GetType().GetFields())
			{
				if (field.IsInitOnly || field.Name == "Data" || !componentData.ContainsKey(field.Name))
				{
					continue;
				}

				object converted;
				if (BaseComponent.TryConvert(componentData[field.Name], field.FieldType, out converted))
				{
					field.SetValue(this, converted);
				}
			}
		}

		Data = bag;
	}
}
