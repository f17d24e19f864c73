/// <summary>
/// Claims the level-up reward for one level and flushes immediately, with no local handling.
/// </summary>
public class ClaimLevelUpRewardTransaction : BaseTransaction
{
	public ClaimLevelUpRewardTransaction(int level)
		: base()
	{
		this.Service = "UserService";
		this.Method = "ClaimLevelUpReward";
		this.Args["level"] = level;
		FlushImmediately = true;
	}

	public override void onComplete()
	{
	}
}
