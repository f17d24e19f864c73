/*
 * Loads Player objects straight from an init-user answer, edited as nested dictionaries before
 * loading, and checks the values read back without running the game's UI. The tests cover the
 * starting wallet and counters, grants capped by a matching capacity resource and floored at zero,
 * and a regenerating resource whose ticker time sets how many points it has regained.
 */
using System.Collections.Generic;
using Xunit;

public class PlayerStateTests : GameTest
{
	[Fact]
	public void NewPlayerFromServerReadsBackResourcesCountersAndHeroes()
	{
		Dictionary<string, object> initUser = TestGame.InitUserAnswer();
		Dictionary<string, object> player = initUser["player"] as Dictionary<string, object>;
		player["Heroes"] = new Dictionary<string, object> { { "hero_1", new Dictionary<string, object> { { "Name", "e_hero_fighter_male" } } } };

		Player p = TestGame.LoadPlayer(initUser);

		Assert.Equal(1000, p.GetResourceValue("e_resource_coin"));
		Assert.Equal(50, p.GetResourceValue("e_resource_premium"));
		Assert.Equal(10, p.GetResourceValue("e_resource_energy"));
		Assert.Equal(5, p.Counters["PopulationMax"]);
		Assert.False(p.HasCompletedFTUE);
		Assert.True(p.HasHeroByEntityTemplateId("e_hero_fighter_male"));
	}

	[Fact]
	public void GrantIsCappedByCapacityResourceAndSpendStopsAtMinimum()
	{
		Player p = TestGame.LoadPlayer(TestGame.InitUserAnswer());

		p.GrantResource("e_resource_energy", 25);
		Assert.Equal(10, p.GetResourceValue("e_resource_energy"));

		// Raising the capacity by 20 lifts the energy cap from 10 to 30, so the next grant of 25
		// stops at 30.
		p.GrantResource("e_resource_energy_capacity", 20);
		p.GrantResource("e_resource_energy", 25);
		Assert.Equal(30, p.GetResourceValue("e_resource_energy"));

		p.GrantResource("e_resource_coin", -5000);
		Assert.Equal(0, p.GetResourceValue("e_resource_coin"));
	}

	[Fact]
	public void EnergyRegainsAPointEachRegenPeriodUpToItsCap()
	{
		ServiceLocator.EntityTemplates.initializeEntityTemplate(new UnityEngine.GameObject("e_resource_stamina"), "e_resource_stamina", new Dictionary<string, object>
		{
			{ "components", new Dictionary<string, object> { { "Resource", new Dictionary<string, object> { { "Storage", "wallet" }, { "Regen", true }, { "RegenDurationSecondsBase", 60 }, { "MaxQuantity", 5 } } } } }
		});
		double now = ServiceLocator.time.projectedServerTimeInMilliseconds;
		Dictionary<string, object> initUser = TestGame.InitUserAnswer();
		Dictionary<string, object> player = initUser["player"] as Dictionary<string, object>;
		(player["Wallet"] as Dictionary<string, object>)["e_resource_stamina"] = 1;
		// With a 60-second period and the ticker 150 seconds back, two full periods have passed: 1
		// + 2 = 3, and the next point is 30 seconds (30000 ms) away.
		player["Tickers"] = new Dictionary<string, object> { { "e_resource_stamina", now - 150000 } };
		Player p = TestGame.LoadPlayer(initUser);

		Assert.Equal(3, p.GetResourceValue("e_resource_stamina"));
		Assert.Equal(30000, p.GetTimeUntilNextTick("e_resource_stamina"));

		// An hour back would give 60 points, but MaxQuantity caps it at 5, and a full resource has
		// no time left to its next tick.
		p.Tickers["e_resource_stamina"] = now - 3600000;
		Assert.Equal(5, p.GetResourceValue("e_resource_stamina"));
		Assert.Equal(0, p.GetTimeUntilNextTick("e_resource_stamina"));
	}
}
