/// <summary>
/// When a building's current blessing began, in server seconds; 0 when it was never blessed.
/// </summary>
public class BlessComponentData : BaseComponentPersistentData
{
	public double BlessBeginTime;

	/// <summary>
	/// Seconds left of the blessing, 0 once it has run out.
	/// </summary>
	public double GetBlessTimeRemaining(BlessComponent config)
	{
		if (BlessBeginTime <= 0 || config == null)
		{
			return 0;
		}
		double remaining = BlessBeginTime + config.BlessDuration - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d;
		return remaining > 0 ? remaining : 0;
	}

	public bool IsBlessActive(BlessComponent config)
	{
		return GetBlessTimeRemaining(config) > 0;
	}

	/// <summary>
	/// Whether the blessing counts for combat, which it does for as long as it lasts.
	/// </summary>
	public bool IsCombatBlessActive(BlessComponent config)
	{
		return IsBlessActive(config);
	}
}
