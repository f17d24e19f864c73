using System.Collections.Generic;

/// <summary>
/// One effect a buff-giving entity grants (a statue, an event fixture, an enchantment catalyst or
/// shield). BuffContext says who receives it ("Attacker", "Defender", "Harvest", "Bonus" or, for
/// enchantment modifiers, their own key), BuffType what kind it is ("Attribute", "HarvestBonus",
/// "PvPResourceBonus", ...), TargetAttribute the stat or resource it changes, and ValueType
/// whether Amount is a fraction of the base value ("Percentage") or a flat amount.
/// Requirements, when given, must all pass for the buff to be active.
/// </summary>
[System.Serializable]
public class Buff
{
	public const string VALUE_TYPE_PERCENTAGE = "Percentage";
	public const string VALUE_TYPE_FLAT = "Flat";

	public string BuffContext;
	public string BuffType;
	public string TargetAttribute;
	public string ValueType;
	public float Amount;
	public RequirementSet Requirements;

	/// <summary>
	/// Reads one buff definition of an "Effects" list: BuffType (default "Attribute"),
	/// TargetAttribute, ValueType (default flat), Amount and an optional Requirements list.
	/// </summary>
	public static Buff LoadBuff(string context, Dictionary<string, object> definition)
	{
		Buff buff = new Buff();
		buff.BuffContext = context;
		buff.BuffType = definition.SafeGetString("BuffType", GlobalBuffComponent.BUFF_TYPE_ATTRIBUTE);
		buff.TargetAttribute = definition.SafeGetString("TargetAttribute", string.Empty);
		buff.ValueType = definition.SafeGetString("ValueType", VALUE_TYPE_FLAT);
		buff.Amount = (float)definition.SafeGetDouble("Amount", 0);

		List<object> requirements = null;
		if (definition.ContainsKey("Requirements"))
		{
			requirements = definition["Requirements"] as List<object>;
		}
		if (requirements != null)
		{
			buff.Requirements = new RequirementSet();
			buff.Requirements.RequirementName = context;
			buff.Requirements.Initialize(requirements);
		}
		return buff;
	}

	/// <summary>
	/// A copy whose Amount can be changed without touching this buff. The requirements are shared.
	/// </summary>
	public Buff Clone()
	{
		Buff copy = new Buff();
		copy.BuffContext = BuffContext;
		copy.BuffType = BuffType;
		copy.TargetAttribute = TargetAttribute;
		copy.ValueType = ValueType;
		copy.Amount = Amount;
		copy.Requirements = Requirements;
		return copy;
	}

	/// <summary>
	/// Active when it has no requirements or all of them pass for the given context (the building
	/// id, the hero data of a fighter...).
	/// </summary>
	public bool IsActive(Dictionary<string, object> extraData)
	{
		if (Requirements == null)
		{
			return true;
		}
		return Requirements.CheckRequirements(extraData);
	}

	/// <summary>
	/// The text shown for this buff on the building that grants it, e.g. "+10% Armor" for an
	/// attacker. A localized "buff_&lt;context&gt;_&lt;type&gt;" line (Buildings table) is used when it
	/// exists, given the amount, the stat name and the building name.
	/// </summary>
	public string Describe(EntityPersistentData building, GlobalBuffComponent source)
	{
		bool isPercentage = ValueType == VALUE_TYPE_PERCENTAGE;
		string amount = isPercentage ? (Amount * 100f).ToString("N0") + "%" : Amount.ToString("N0");
		if (Amount >= 0)
		{
			amount = "+" + amount;
		}

		string attribute = StatisticsComponent.StatFriendlyName(TargetAttribute);
		if (string.IsNullOrEmpty(attribute))
		{
			attribute = TargetAttribute;
		}

		string buildingName = string.Empty;
		if (building != null && JB.HasKey(building.EntityTemplateId, "Buildings"))
		{
			buildingName = JB.Loc(building.EntityTemplateId, "Buildings");
		}
		string locKey = ("buff_" + BuffContext + "_" + BuffType).ToLower();
		if (JB.HasKey(locKey, "Buildings"))
		{
			return JB.LocWithParams(locKey, "Buildings", Hash.Create("amount", amount, "attribute", attribute, "building", buildingName));
		}
		return amount + " " + attribute;
	}
}
