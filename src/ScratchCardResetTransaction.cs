/*
 * Resets the player's scratch card from the server reply and keeps local state matching it. When
 * the reply has no errorMessage, it clears the daily PvP win counters if the old card has expired,
 * then loads the new card id and start time and clears the scratches and rewards. It also records
 * whether the new card is basic or premium. The town HUD is resynced whether or not the reset
 * succeeded.
 */
using System;
using UnityEngine;

public class ScratchCardResetTransaction : BaseTransaction {

    public ScratchCardResetTransaction() {
        Service = "ScratchCardService";
        Method = "ResetScratchCard";
    }

    public override void onComplete() {

        if (!ResultsRaw.ContainsKey("errorMessage")) {

            // if there are any pvp_daily_wins_ts and pvp_daily_wins, clear them because a new day
            // has started with a brand new card supply and that counter should now track victories
            // since module started.
            double now = ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0;
            // StartTime and now are both in seconds, so a card started at 1000 expires at 87400,
            // one day later.
            double cardInvalidationTime = GameState.Player.ScratchCard.StartTime + 86400;

            if (now >= cardInvalidationTime) {
                GameState.Player.SetCounterValue("pvp_daily_wins_ts", 0);
                GameState.Player.SetCounterValue("pvp_daily_wins", 0);
            }

            GameState.Player.ScratchCard.ScratchCardETID = ResultsRaw["scratch"].ToString();
            GameState.Player.ScratchCard.StartTime = Convert.ToInt32(ResultsRaw["startTime"]);
            GameState.Player.ScratchCard.Scratches = 0;
            // Fifteen empty reward slots replace the previous card's rewards.
            GameState.Player.ScratchCard.RolledRewards = new InboxItem[15];

            // log chest refresh (basic or premium)
            GameObject scratchCardObj =
                    ServiceLocator.EntityTemplates.getEntityTemplateByName(
                    GameState.Player.ScratchCard.ScratchCardETID);
            ScratchCardComponent card = scratchCardObj.GetComponent<ScratchCardComponent>();

            var consumption = card.Requirements.GetConsumeAmounts("Purchase");
            string type = "Basic";
            // A card counts as Premium when its Purchase requirement uses the premium scratch key,
            // and as Basic otherwise.
            if (consumption.ContainsKey("e_resource_scratch_key_premium"))
                type = "Premium";

            ServiceLocator.Stats.Count(
                "chest_refresh", GameState.Player.ScratchCard.ScratchCardETID, type
            );
        }

        if (ServiceLocator.UIManager.TownHUD != null) {
            ServiceLocator.UIManager.TownHUD.SyncHUD(false);
        }

        base.onComplete();
    }
}
