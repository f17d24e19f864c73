/*
 * Fetches a guild currency leaderboard amount for one currency key and, on a reply with
 * currentAmount and no errorCode, stores it in the player's guild LBCurrency map under that key.
 */
using System;

public class GetGuildCurrencyTransaction : BaseTransaction {
	string currency = null;

	public GetGuildCurrencyTransaction(string currencyKey) {
		Service = "GuildService";
		Method = "getCurrencyLeaderboard";
		Args["currencyKey"] = currencyKey;
		this.currency = currencyKey;
	}

	public override void onComplete() {
		if (!ResultsRaw.ContainsKey("errorCode") &&
			ResultsRaw.ContainsKey("currentAmount")) {
			Double oldCurrencyAmount = GameState.Player.Guild.LBCurrency.ContainsKey(currency) ? GameState.Player.Guild.LBCurrency[currency] : 0;
			GameState.Player.Guild.LBCurrency[currency] = Convert.ToDouble(ResultsRaw["currentAmount"]);
		}
		base.onComplete();
	}
}
