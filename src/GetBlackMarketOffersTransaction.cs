/*
 * Fetches black market offers and turns the raw offersResult list into RollReward entries through
 * a RollComponent.
 */
using System.Collections.Generic;

public class GetBlackMarketOffersTransaction : BaseTransaction {
	public List<RollReward> offers;
	public int refreshCount;

	public GetBlackMarketOffersTransaction() {
		Service = "BlackMarketService";
		Method = "GetOffers";
		FlushImmediately = true;
	}

	public override void onComplete() {
		if (ResultsRaw.ContainsKey("offersResult")) {
			List<object> rewards = ResultsRaw["offersResult"] as List<object>;
			// A missing or non-list offersResult leaves offers null, so readers must check it.
			if (rewards != null) {
				RollComponent rollComp = new RollComponent();
				offers = rollComp.GetRollRewards(rewards);
			}
		}
		base.onComplete();
	}
}
