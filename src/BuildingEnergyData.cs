/// <summary>
/// When a building's energy will be full, in server seconds.
/// </summary>
public class BuildingEnergyData : BaseComponentPersistentData
{
	public double CompletionTime;

	/// <summary>
	/// A new building starts full.
	/// </summary>
	public void Init(BuildingEnergyComponent component)
	{
		CompletionTime = ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d;
	}
}
