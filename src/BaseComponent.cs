using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Base of every entity component. A template component is built from its dictionary in the
/// entity template: InitializeComponent copies each key that names a public field of a simple type
/// (string, number, bool, enum, or an array of those) into that field; subclasses parse the rest
/// themselves. Keys that name no field, or hold a value of another shape, are left alone, so a
/// field that a subclass parsed into a richer type is never overwritten here.
/// </summary>
public class BaseComponent : MonoBehaviour
{
	public virtual void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		if (componentData == null)
		{
			return;
		}

		foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			// Only the game's own fields: those the engine's base classes declare are left alone.
			if (field.IsInitOnly || !typeof(BaseComponent).IsAssignableFrom(field.DeclaringType) || !componentData.ContainsKey(field.Name))
			{
				continue;
			}

			object converted;
			if (TryConvert(componentData[field.Name], field.FieldType, out converted))
			{
				field.SetValue(this, converted);
			}
		}
	}

	/// <summary>
	/// The requirements dictionary under key ("Requirements" unless named) as a collection:
	/// empty, never null, when the key is missing.
	/// </summary>
	protected static RequirementCollection ReadRequirements(Dictionary<string, object> componentData, string key = "Requirements")
	{
		RequirementCollection requirements = new RequirementCollection();
		if (componentData.ContainsKey(key))
		{
			requirements.Initialize(componentData[key] as Dictionary<string, object>);
		}
		return requirements;
	}

	/// <summary>
	/// Called on each component of a freshly created entity instance.
	/// </summary>
	public virtual void OnNewEntity()
	{
	}

	/// <summary>
	/// Called on each component once an entity instance has taken its persistent data.
	/// </summary>
	public virtual void OnLoadedFromPersistentData()
	{
	}

	/// <summary>
	/// Writes the component's name and public fields to the debug log.
	/// </summary>
	public virtual void Describe()
	{
		GameLog.debug("-------------------");
		GameLog.debug(GetType().Name);
		GameLog.debug("-------------------");
		foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			if (typeof(BaseComponent).IsAssignableFrom(field.DeclaringType))
			{
				GameLog.debug("   " + field.Name + " : " + field.GetValue(this));
			}
		}
	}

	/// <summary>
	/// The template id of the entity this component sits on, or null without a
	/// JuiceboxGameObjectComponent beside it.
	/// </summary>
	public string GetEntityTemplateId()
	{
		return gameObject.GetEntityTemplateId();
	}

	/// <summary>
	/// Converts a parsed JSON value (string, long, double, bool or list) to a field type of the
	/// simple kinds; anything else reports false.
	/// </summary>
	public static bool TryConvert(object value, Type type, out object result)
	{
		result = null;
		if (value == null)
		{
			if (!type.IsValueType)
			{
				return true;
			}
			return false;
		}

		try
		{
			if (type == typeof(string))
			{
				if (value is string || value is bool || value is long || value is int || value is double || value is float)
				{
					result = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
					return true;
				}
				return false;
			}
			if (type.IsEnum)
			{
				if (value is string)
				{
					result = Enum.Parse(type, (string)value, true);
					return true;
				}
				if (value is long || value is int || value is double)
				{
					result = Enum.ToObject(type, Convert.ToInt32(value));
					return true;
				}
				return false;
			}
			if (type == typeof(bool))
			{
				if (value is bool)
				{
					result = value;
					return true;
				}
				if (value is string)
				{
					bool b;
					if (bool.TryParse((string)value, out b))
					{
						result = b;
						return true;
					}
				}
				if (value is long || value is int || value is double)
				{
					result = Convert.ToDouble(value) != 0;
					return true;
				}
				return false;
			}
			if (type.IsPrimitive || type == typeof(decimal))
			{
				if (value is Dictionary<string, object> || value is List<object>)
				{
					return false;
				}
				result = Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
				return true;
			}
			if (type.IsArray)
			{
				List<object> list = value as List<object>;
				Type elementType = type.GetElementType();
				if (list == null || !(elementType == typeof(string) || elementType.IsPrimitive || elementType.IsEnum))
				{
					return false;
				}
				Array array = Array.CreateInstance(elementType, list.Count);
				for (int i = 0; i < list.Count; i++)
				{
					object element;
					if (!TryConvert(list[i], elementType, out element))
					{
						return false;
					}
					array.SetValue(element, i);
				}
				result = array;
				return true;
			}
		}
		catch (Exception)
		{
			return false;
		}
		return false;
	}
}
