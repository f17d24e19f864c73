using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// An entity's triggers: for each trigger key ("OnSuccess", "OnSell", "OnUpgradeComplete",
/// "OnPlace"...) the list of actions TriggerManager runs, from the template's "key": [action, ...]
/// pairs. An action reads ActionType, ActionKey, ActionQuantity, ActionSpeaker, ActionDialog,
/// ActionTitle, ActionButtonText, TimerDuration, TriggerExtraFlags, Params (or ParamArray),
/// Requirements and DecisionOptions.
/// </summary>
public class TriggerComponent : BaseComponent
{
	// Every action of every trigger key, in order, each carrying its key as TriggerType (a prefab keeps
	// lists, not dictionaries).
	[SerializeField]
	protected List<TriggerData> triggers = new List<TriggerData>();

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		triggers = new List<TriggerData>();
		foreach (KeyValuePair<string, object> kvp in componentData)
		{
			List<object> list = kvp.Value as List<object>;
			if (list != null)
			{
				triggers.AddRange(populateTriggerArray(entityName, kvp.Key, list));
			}
		}

		base.InitializeComponent(entityName, componentData);
	}

	/// <summary>
	/// The triggers under the key, or null when the entity has none.
	/// </summary>
	public TriggerData[] GetTriggersByKey(string key)
	{
		List<TriggerData> result = key != null ? triggers.FindAll(trigger => trigger.TriggerType == key) : null;
		return result != null && result.Count > 0 ? result.ToArray() : null;
	}

	/// <summary>
	/// The value this template's level has reached of what its upgrades raise (a vault's capacity,
	/// say): the first template of the series' "OnPlace" amount plus the "OnUpgradeComplete"
	/// amounts of every earlier level, counting only actions on the key this template's next
	/// upgrade raises.
	/// </summary>
	public double GetCurrentUpgradeValue()
	{
		return GetCurrentUpgradeValueWithGameObject(gameObject);
	}

	public static double GetCurrentUpgradeValueWithGameObject(GameObject entityTemplate)
	{
		TriggerComponent own = entityTemplate.GetComponent<TriggerComponent>();
		string key = FirstActionKey(own, "OnUpgradeComplete");

		List<GameObject> series = new List<GameObject>(entityTemplate.GetAllEntityTemplatesInSeries());
		string ownId = entityTemplate.GetEntityTemplateId();
		if (key == null)
		{
			// The last level upgrades no further; take the key from the levels before it.
			foreach (GameObject level in series)
			{
				key = key ?? FirstActionKey(level.GetComponent<TriggerComponent>(), "OnUpgradeComplete");
			}
		}
		if (key == null)
		{
			key = FirstActionKey(own, "OnPlace");
		}
		if (key == null)
		{
			return 0;
		}

		double value = 0;
		for (int i = 0; i < series.Count; i++)
		{
			TriggerComponent levelTriggers = series[i].GetComponent<TriggerComponent>();
			if (i == 0)
			{
				value += SumActions(levelTriggers, "OnPlace", key);
			}
			if (series[i].GetEntityTemplateId() == ownId)
			{
				break;
			}
			value += SumActions(levelTriggers, "OnUpgradeComplete", key);
		}
		return value;
	}

	protected static string FirstActionKey(TriggerComponent component, string triggerKey)
	{
		TriggerData[] list = component != null ? component.GetTriggersByKey(triggerKey) : null;
		if (list != null)
		{
			foreach (TriggerData data in list)
			{
				if (!string.IsNullOrEmpty(data.ActionKey))
				{
					return data.ActionKey;
				}
			}
		}
		return null;
	}

	protected static double SumActions(TriggerComponent component, string triggerKey, string actionKey)
	{
		double sum = 0;
		TriggerData[] list = component != null ? component.GetTriggersByKey(triggerKey) : null;
		if (list != null)
		{
			foreach (TriggerData data in list)
			{
				if (data.ActionKey == actionKey)
				{
					sum += data.ActionQuantity;
				}
			}
		}
		return sum;
	}

	/// <summary>
	/// Builds the actions of one trigger key; entries that are not dictionaries are skipped.
	/// </summary>
	public static TriggerData[] populateTriggerArray(string entityName, string triggerType, List<object> entries)
	{
		return ReadEntries("Trigger", entityName, triggerType, entries, delegate(Dictionary<string, object> data)
		{
			TriggerData trigger = new TriggerData();
			trigger.TriggerType = triggerType;
			ReadAction(data, out trigger.ActionType, out trigger.ActionKey, out trigger.ActionQuantity, out trigger.ActionSpeaker,
				out trigger.ActionDialog, out trigger.ActionTitle, out trigger.ActionButtonText, out trigger.TimerDuration,
				out trigger.TriggerExtraFlags, out trigger.ParamArray);

			if (data.ContainsKey("Requirements"))
			{
				RequirementSet requirements = new RequirementSet();
				requirements.RequirementName = triggerType;
				requirements.Initialize(data["Requirements"] as List<object>);
				trigger.Requirements = requirements;
			}

			Dictionary<string, object> options = data.GetSubtree("DecisionOptions");
			if (options != null)
			{
				List<DecisionOption> decisionOptions = new List<DecisionOption>();
				foreach (KeyValuePair<string, object> option in options)
				{
					Dictionary<string, object> optionData = option.Value as Dictionary<string, object>;
					if (optionData != null)
					{
						decisionOptions.Add(DecisionOption.Create(option.Key, optionData));
					}
				}
				trigger.DecisionOptions = decisionOptions.ToArray();
			}
			return trigger;
		});
	}

	/// <summary>
	/// Builds narrative actions (dialog boxes and decision points) the same way, without
	/// requirements or options.
	/// </summary>
	public static NarrativeTriggerData[] populateNarTriggerArray(string entityName, string triggerType, List<object> entries)
	{
		return ReadEntries("Narrative trigger", entityName, triggerType, entries, delegate(Dictionary<string, object> data)
		{
			NarrativeTriggerData trigger = new NarrativeTriggerData();
			trigger.TriggerType = triggerType;
			ReadAction(data, out trigger.ActionType, out trigger.ActionKey, out trigger.ActionQuantity, out trigger.ActionSpeaker,
				out trigger.ActionDialog, out trigger.ActionTitle, out trigger.ActionButtonText, out trigger.TimerDuration,
				out trigger.TriggerExtraFlags, out trigger.ParamArray);
			return trigger;
		});
	}

	/// <summary>
	/// Builds one item from each entry of a trigger key; entries that are not dictionaries are
	/// skipped with a warning.
	/// </summary>
	static T[] ReadEntries<T>(string kind, string entityName, string triggerType, List<object> entries, Func<Dictionary<string, object>, T> build)
	{
		List<T> result = new List<T>();
		if (entries == null)
		{
			return result.ToArray();
		}
		foreach (object entry in entries)
		{
			Dictionary<string, object> data = entry as Dictionary<string, object>;
			if (data == null)
			{
				GameLog.warn(kind + " " + triggerType + " of " + entityName + " is not a dictionary");
				continue;
			}
			result.Add(build(data));
		}
		return result.ToArray();
	}

	/// <summary>
	/// The fields every action has, trigger or narrative.
	/// </summary>
	static void ReadAction(Dictionary<string, object> data, out string actionType, out string actionKey, out double actionQuantity,
		out string actionSpeaker, out string actionDialog, out string actionTitle, out string actionButtonText, out double timerDuration,
		out string[] triggerExtraFlags, out string[] paramArray)
	{
		actionType = data.SafeGetString("ActionType", null);
		actionKey = data.SafeGetString("ActionKey", null);
		actionQuantity = data.SafeGetDouble("ActionQuantity", 0);
		actionSpeaker = data.SafeGetString("ActionSpeaker", null);
		actionDialog = data.SafeGetString("ActionDialog", null);
		actionTitle = data.SafeGetString("ActionTitle", null);
		actionButtonText = data.SafeGetString("ActionButtonText", null);
		timerDuration = data.SafeGetDouble("TimerDuration", 0);
		triggerExtraFlags = ReadStrings(data, "TriggerExtraFlags");
		paramArray = ReadParams(data);
	}

	protected static string[] ReadStrings(Dictionary<string, object> data, string key)
	{
		List<object> list = data.ContainsKey(key) ? data[key] as List<object> : null;
		if (list == null)
		{
			return null;
		}
		string[] result = new string[list.Count];
		for (int i = 0; i < list.Count; i++)
		{
			result[i] = list[i] != null ? Convert.ToString(list[i], System.Globalization.CultureInfo.InvariantCulture) : null;
		}
		return result;
	}

	/// <summary>
	/// "Params": {k: v} becomes the flat pairs [k, v, ...]; a "ParamArray" list is taken as is.
	/// </summary>
	protected static string[] ReadParams(Dictionary<string, object> data)
	{
		Dictionary<string, object> parameters = data.GetSubtree("Params");
		if (parameters != null)
		{
			List<string> pairs = new List<string>();
			foreach (KeyValuePair<string, object> pair in parameters)
			{
				pairs.Add(pair.Key);
				pairs.Add(pair.Value != null ? Convert.ToString(pair.Value, System.Globalization.CultureInfo.InvariantCulture) : null);
			}
			return pairs.ToArray();
		}
		return ReadStrings(data, "ParamArray");
	}
}
