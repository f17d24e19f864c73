/*
 * Rushes a PvP building's defence and passes the outcome to PvpManager. heroIds become strings and
 * xpReward becomes an int; these fall back to an empty list and 0 when missing. ShowDefendResults
 * runs on every reply, even when only the fallback values are there.
 */
using System.Collections.Generic;

public class RushDefendingTransaction : BaseTransaction {
    public RushDefendingTransaction(string buildingId) : base() {
        Service = "PvpService";
        Method = "RushDefending";
        Args.Add("buildingId", buildingId);
    }

    public override void onComplete() {
        List<string> defendingHeroIds = new List<string>();
        int xpReward = 0;

        if (this.ResultsRaw.ContainsKey("heroIds")) {
            List<object> heroIds = this.ResultsRaw["heroIds"] as List<object>;
            foreach (object heroId in heroIds) {
                defendingHeroIds.Add(heroId.ToString());
            }
        }

        if (this.ResultsRaw.ContainsKey("xpReward")) {
            xpReward = System.Convert.ToInt32(this.ResultsRaw["xpReward"]);
        }

        ServiceLocator.PvpManager.ShowDefendResults(defendingHeroIds, xpReward);
    }
}
