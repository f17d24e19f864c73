using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A hero or unit trait. A stat trait (TargetAttribute set) adds its value to that stat; a combat
/// trait (CombatType set) names the combat actions a fighter may use under that AI priority, and
/// its value scales the actions' effects. The value at a level is Value plus ValueGrowth for each
/// level above the first. TraitRequirement holds the "LevelUp" costs.
/// </summary>
public class TraitComponent : BaseComponent
{
	public string CombatType;
	public string[] CombatActions;
	public string TargetAttribute;
	public double Value;
	public double ValueGrowth;
	public RequirementCollection TraitRequirement;

	private List<CombatActionComponent> m_SortedActions;

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		base.InitializeComponent(entityName, componentData);

		if (CombatActions == null)
		{
			CombatActions = new string[0];
		}

		TraitRequirement = ReadRequirements(componentData, "TraitRequirement");
	}

	/// <summary>
	/// The trait's value at the given level; level 1 (or less) gives Value.
	/// </summary>
	public float GetTraitValue(int level)
	{
		int steps = Mathf.Max(0, level - 1);
		return (float)(Value + ValueGrowth * steps);
	}

	/// <summary>
	/// The combat action components named by CombatActions, highest Priority first; actions of
	/// equal priority keep their listed order. Built once.
	/// </summary>
	public List<CombatActionComponent> GetSortedCombatActions()
	{
		if (m_SortedActions == null)
		{
			List<CombatActionComponent> actions = new List<CombatActionComponent>();
			foreach (string actionName in CombatActions)
			{
				GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(actionName, false);
				if (template == null)
				{
					GameLog.warn("TraitComponent: unknown combat action " + actionName);
					continue;
				}
				CombatActionComponent action = template.GetComponent<CombatActionComponent>();
				if (action != null)
				{
					actions.Add(action);
				}
			}

			List<CombatActionComponent> sorted = new List<CombatActionComponent>();
			foreach (CombatActionComponent action in actions)
			{
				int index = 0;
				while (index < sorted.Count && sorted[index].Priority >= action.Priority)
				{
					index++;
				}
				sorted.Insert(index, action);
			}
			m_SortedActions = sorted;
		}
		return m_SortedActions;
	}
}
