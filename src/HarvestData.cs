/// <summary>
/// When a harvesting building was last collected, in server seconds.
/// </summary>
public class HarvestData : BaseComponentPersistentData
{
	public double LastHarvestTime;
}
