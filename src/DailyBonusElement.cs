using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One day of a daily bonus schedule: what is given (Key, an entity template id) and how much,
/// with the hero parameters when it is a hero.
/// </summary>
[System.Serializable]
public class DailyBonusElement
{
	public string Key;
	public int Quantity = 1;
	public DailyBonusParams Params = new DailyBonusParams();

	public static DailyBonusElement Load(Dictionary<string, object> data)
	{
		DailyBonusElement element = new DailyBonusElement();
		element.Key = data.SafeGetString("Key", null);
		element.Quantity = data.SafeGetInt("Quantity", 1);
		element.Params = DailyBonusParams.Load(data.GetSubtree("Params"));
		return element;
	}

	/// <summary>
	/// The bonus is a hero (its template is tagged "hero").
	/// </summary>
	public bool IsHero()
	{
		if (string.IsNullOrEmpty(Key))
		{
			return false;
		}
		GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(Key, false);
		JuiceboxGameObjectComponent jgoc = template != null ? template.GetComponent<JuiceboxGameObjectComponent>() : null;
		return jgoc != null && jgoc.Tags.Contains("hero");
	}

	/// <summary>
	/// The bonus is premium currency.
	/// </summary>
	public bool IsPremium()
	{
		return Key == "e_resource_premium";
	}
}
