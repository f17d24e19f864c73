/// <summary>
/// Requests the rate-app reward from the user service; completion does nothing, not even base
/// handling.
/// </summary>
public class RateAppRewardTransaction : BaseTransaction
{
	public RateAppRewardTransaction()
	{
		Service = "UserService";
		Method = "DoRateAppReward";
	}

	public override void onComplete()
	{
	}
}
