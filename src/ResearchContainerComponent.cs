using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A lab: the research it offers ("Research": [entity template ids]) and the handling of the
/// research running in it.
/// </summary>
public class ResearchContainerComponent : BaseComponent
{
	public string[] Research = new string[0];

	protected List<ResearchComponent> ResearchTemplates
	{
		get
		{
			List<ResearchComponent> result = new List<ResearchComponent>();
			foreach (string id in Research)
			{
				GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(id, false);
				ResearchComponent research = template != null ? template.GetComponent<ResearchComponent>() : null;
				if (research != null)
				{
					result.Add(research);
				}
			}
			return result;
		}
	}

	/// <summary>
	/// The research the lab shows: all of it but what its "Visible" requirements hide.
	/// </summary>
	public List<ResearchComponent> AvailableResearch
	{
		get
		{
			return ResearchTemplates.FindAll(research => !research.Requirements.HasRequirements("Visible") || research.Requirements.Check("Visible").Success);
		}
	}

	/// <summary>
	/// The shown research that is not locked.
	/// </summary>
	public List<ResearchComponent> UnlockedResearch
	{
		get
		{
			return AvailableResearch.FindAll(research => !research.IsLocked);
		}
	}

	public bool HasActiveResearch(ResearchContainerData data)
	{
		return data != null && data.ActiveResearch != null && data.ActiveResearch.Count > 0;
	}

	/// <summary>
	/// The running research, earliest started first.
	/// </summary>
	public List<ResearchInProgress> GetActiveResearch(ResearchContainerData data)
	{
		List<ResearchInProgress> result = new List<ResearchInProgress>();
		if (data == null || data.ActiveResearch == null)
		{
			return result;
		}
		foreach (KeyValuePair<string, int> kvp in data.ActiveResearch)
		{
			GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(kvp.Key, false);
			ResearchInProgress inProgress = new ResearchInProgress();
			inProgress.EntityTemplateId = kvp.Key;
			inProgress.Research = template != null ? template.GetComponent<ResearchComponent>() : null;
			inProgress.StartedAt = kvp.Value;
			inProgress.Container = data;
			if (inProgress.Research != null)
			{
				result.Add(inProgress);
			}
			else
			{
				GameLog.warn("Active research " + kvp.Key + " has no research template");
			}
		}
		result.Sort((a, b) => a.StartedAt.CompareTo(b.StartedAt));
		return result;
	}

	/// <summary>
	/// Ends the research (rushed or run out), runs its "OnComplete" triggers and tells the server.
	/// </summary>
	public void CompleteResearch(ResearchInProgress inProgress, bool isRush)
	{
		inProgress.Container.ActiveResearch.Remove(inProgress.EntityTemplateId);
		ServiceLocator.TriggerManager.HandleTrigger(inProgress.Research.gameObject, "OnComplete", null);

		CompleteResearchTransaction transaction = new CompleteResearchTransaction(inProgress.Container.Data.EntityId, inProgress.EntityTemplateId, isRush);
		transaction.queue();
	}
}
