using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// An achievement: one counter requirement ("Task") and the achievement's id on the platform's
/// game network ("GPGSId").
/// </summary>
public class AchievementComponent : BaseComponent
{
	public string GPGSId;
	public Requirement Task;

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		base.InitializeComponent(entityName, componentData);

		Dictionary<string, object> task = componentData.GetSubtree("Task");
		if (task == null && componentData.ContainsKey("Task") && componentData["Task"] is List<object>)
		{
			List<object> list = componentData["Task"] as List<object>;
			task = list.Count > 0 ? list[0] as Dictionary<string, object> : null;
		}
		if (task != null)
		{
			Task = Requirement.Create(task);
		}
		else
		{
			GameLog.warn("Achievement " + entityName + " has no Task");
		}
	}

	/// <summary>
	/// True once the player's counter meets the task.
	/// </summary>
	public bool IsComplete
	{
		get { return Task != null && Task.Check(null); }
	}
}
