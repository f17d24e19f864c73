/*
 * Removes a hero the player placed in a guild and collects its coins: hourly coins from overTime
 * and rental coins from hires.
 */
using System;
using System.Collections.Generic;

public class GuildHeroCollectTransaction : BaseTransaction {
	protected string HeroID;

	public GuildHeroCollectTransaction(string guildId, string heroId) {
		Service = "GuildService";
		Method = "RemoveGuildHero";
		Args["guildId"] = guildId;
		Args["heroId"] = heroId;
		FlushImmediately = true;
		HeroID = heroId;
	}

	public override void onComplete() {
		int hourlyCoins = Convert.ToInt32(ResultsRaw["overTime"]);
		int rentalCoins = Convert.ToInt32(ResultsRaw["hires"]);

		// After the waiting screen closes, it logs both amounts as coin purchases and opens the
		// collect popup; the hero's entry is read from GuildHeroes before it is removed there.
		WaitingScreen.CloseScreen(delegate {
			ServiceLocator.Stats.Purchase( "e_resource_coin", "e_resource_rental_claim", 0, hourlyCoins, "hourly" );
			ServiceLocator.Stats.Purchase( "e_resource_coin", "e_resource_rental_claim", 0, rentalCoins, "rentals" );
			GuildHeroDigest gh = GameState.Player.GuildMembership.GuildHeroes[HeroID];

			GuildRentalCollectPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<GuildRentalCollectPopup>("GuildRentHeroCollectPopup");
			popup.Init(gh, hourlyCoins, rentalCoins);

			GameState.Player.GuildMembership.GuildHeroes.Remove(HeroID);
		});
			
	}
}
