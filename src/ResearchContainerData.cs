using System;
using System.Collections.Generic;

/// <summary>
/// The research running in a lab: research entity template id to its start (server seconds).
/// </summary>
public class ResearchContainerData : BaseComponentPersistentData
{
	public Dictionary<string, int> ActiveResearch;

	public void Init()
	{
		ActiveResearch = new Dictionary<string, int>();
	}

	public override void LoadPersistentData(Dictionary<string, object> componentData, EntityPersistentData bag)
	{
		ActiveResearch = new Dictionary<string, int>();
		Dictionary<string, object> active = componentData.GetSubtree("ActiveResearch");
		if (active != null)
		{
			foreach (KeyValuePair<string, object> kvp in active)
			{
				ActiveResearch[kvp.Key] = Convert.ToInt32(kvp.Value);
			}
		}
		Data = bag;
	}
}
