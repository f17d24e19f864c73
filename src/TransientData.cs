using System.Collections.Generic;

/// <summary>
/// Persistent block of a hero rented from a guild: it can be used until EndTime (server time in
/// seconds) for as many battles as Uses says.
/// </summary>
public class TransientData : BaseComponentPersistentData
{
	public int EndTime;
	public int Uses;

	public TransientData() : base()
	{
	}

	public override void LoadPersistentData(Dictionary<string, object> componentData, EntityPersistentData bag)
	{
		EndTime = (int)componentData.SafeGetDouble("EndTime", 0);
		Uses = componentData.SafeGetInt("Uses", 0);
		Data = bag;
	}
}
