/*
 * Claims guild rewards on the server and, once the server succeeds, applies them locally.
 */
using System.Collections.Generic;

public class ClaimGuildRewardTransaction : BaseTransaction
{
	private List<MemberReward> ClaimableRewards;

	public ClaimGuildRewardTransaction(List<MemberReward> claimableRewards)
		: base()
	{
		ClaimableRewards = claimableRewards;

		this.Service = "GuildService";
		this.Method = "claimGuildReward";
	}

	public override void onComplete()
	{
		// Each reward grants its quantity of its template resource, converted to double, and
		// records its RewardId as claimed. Nothing is applied until the server succeeds.
		foreach(MemberReward reward in ClaimableRewards)
		{
			GameState.Player.GrantResource(reward.EntityTemplateId, (double)reward.Quantity);
			GameState.Player.ClaimedRewardIds.Add(reward.RewardId);
		}
		base.onComplete();
	}
}
