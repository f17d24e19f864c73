/*
 * Asks BlackMarketService to refresh its offers and puts the parsed reply in public fields for the
 * caller. offers stays null when refreshResult is missing or is not a list; otherwise
 * RollComponent turns it into rewards. refreshCount falls back to 0 when the reply does not
 * include it.
 */
using System.Collections.Generic;
using System;

public class RefreshBlackMarketTransaction : BaseTransaction {

    public List<RollReward> offers;
    public int refreshCount;

    public RefreshBlackMarketTransaction() : base() {
        Service = "BlackMarketService";
        Method = "RefreshOffers";
    }

    public override void onComplete() {
        offers = null;
        if (ResultsRaw.ContainsKey("refreshResult"))
        {
            List<object> refreshResult = ResultsRaw["refreshResult"] as List<object>;

            if (refreshResult != null)
            {
                RollComponent rCom = new RollComponent();
                offers = rCom.GetRollRewards(refreshResult);
            }
        }

        refreshCount = 0;
        if (ResultsRaw.ContainsKey("refreshCount"))
        {
            refreshCount = Convert.ToInt32(ResultsRaw["refreshCount"]);
        }

        base.onComplete();
    }
}
