using System;
using System.Collections.Generic;

/// <summary>
/// The heroes in a hospital's beds: hero entity id to the time (server seconds) they were
/// admitted.
/// </summary>
public class HospitalData : BaseComponentPersistentData
{
	public Dictionary<string, int> HospitalBeds = new Dictionary<string, int>();

	public override void LoadPersistentData(Dictionary<string, object> componentData, EntityPersistentData bag)
	{
		HospitalBeds = new Dictionary<string, int>();
		Dictionary<string, object> beds = componentData.GetSubtree("HospitalBeds");
		if (beds != null)
		{
			foreach (KeyValuePair<string, object> kvp in beds)
			{
				HospitalBeds[kvp.Key] = Convert.ToInt32(kvp.Value);
			}
		}
		Data = bag;
	}
}
