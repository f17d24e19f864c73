/// <summary>
/// Collects a named claimable reward through the user service, with no local handling on success.
/// </summary>
public class CollectClaimableRewardTransaction : BaseTransaction
{
    public CollectClaimableRewardTransaction(string rewardName)
        : base()
    {
        this.Service = "UserService";
        this.Method = "collectClaimableReward";
        this.Args["rewardName"] = rewardName;
    }
    
    public override void onComplete()
    {
    }
}
