/*
 * Parses weighted AI priorities and actionable trait names for a combat entity, and lets callers
 * select the trait templates whose CombatType matches.
 */
using System.Collections.Generic;

public class CombatAIComponent : BaseComponent {
	public int Row;
	public List<CombatAIPriority> Priorities;
	public List<string> ActionableTraits;

	public CombatAIComponent() {}

	/// <summary>
	/// Both lists are built before the base initializer runs. A missing key leaves an empty list
	/// rather than null.
	/// </summary>
	public override void InitializeComponent(string entityName, Dictionary<string, System.Object> componentData) {
		Priorities = new List<CombatAIPriority>();
		if (componentData.ContainsKey("Priorities")) {
			Dictionary<string, System.Object> priorities = componentData["Priorities"] as Dictionary<string, System.Object>;
			foreach(KeyValuePair<string, System.Object> pair in priorities) {
				CombatAIPriority priority = new CombatAIPriority();
				priority.PriorityName = pair.Key;
				priority.Weight = System.Convert.ToInt32(pair.Value);
				Priorities.Add(priority);
			}
		}

		ActionableTraits = new List<string>();
		if (componentData.ContainsKey("ActionableTraits")) {
			List<object> actionableTraits = componentData["ActionableTraits"] as List<object>;
			foreach (object actionableTrait in actionableTraits) {
				ActionableTraits.Add(actionableTrait.ToString());
			}
		}

		base.InitializeComponent(entityName, componentData);
	}

	/// <summary>
	/// Keeps matching traits in ActionableTraits order.
	/// </summary>
	public List<TraitComponent> GetTraitsByCombatType(string combatType) {
		List<TraitComponent> traits = new List<TraitComponent>();
		foreach(string traitName in ActionableTraits) {
			UnityEngine.GameObject traitData = ServiceLocator.EntityTemplates.getEntityTemplateByName(traitName, false);
			TraitComponent trait = traitData.GetComponent<TraitComponent>();
			if (trait.CombatType == combatType) {
				traits.Add(trait);
			}
		}
		return traits;
	}
}

[System.Serializable]
public class CombatAIPriority {
	public string PriorityName;
	public int Weight;
}
