/*
 * Unit tests of timed building components, with no UI. Template registers an entity template with
 * a Fixture component and one other configured component. Town loads the player, adds one fixture
 * of that template with given persistent state to the init answer's map, and rebuilds
 * GameState.Map from that map. Now gives the projected server time in seconds, which is the clock
 * the tests set their saved timestamps against.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class TownTests : GameTest
{
	/// <summary>The town InitUserTransaction builds from the server's map, with one more building of the given template.</summary>
	static Map Town(Dictionary<string, object> initUser, string fixtureId, string template, Dictionary<string, object> componentState)
	{
		// The player is loaded before the map is built from the same answer.
		TestGame.LoadPlayer(initUser);
		Dictionary<string, object> map = initUser["map"] as Dictionary<string, object>;
		// Every added fixture sits at tile (4, 6). This also writes into the caller's
		// componentState dictionary.
		componentState["Fixture"] = new Dictionary<string, object> { { "XPos", 4 }, { "YPos", 6 } };
		(map["Fixtures"] as Dictionary<string, object>)[fixtureId] = new Dictionary<string, object> { { "Name", template }, { "PersistentData", componentState } };
		// Map and PlayerMap both point to the same new Map, which the server data is then loaded
		// into.
		GameState.Map = GameState.PlayerMap = new Map();
		GameState.Map.loadFromServerData(map, true);
		return GameState.Map;
	}

	static GameObject Template(string name, string component, Dictionary<string, object> config)
	{
		GameObject template = new GameObject(name);
		ServiceLocator.EntityTemplates.initializeEntityTemplate(template, name, new Dictionary<string, object>
		{
			{ "components", new Dictionary<string, object> { { "Fixture", new Dictionary<string, object>() }, { component, config } } }
		});
		return template;
	}

	static double Now
	{
		// Converts milliseconds to seconds, matching the timestamps that the components store.
		get { return ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d; }
	}

	[Fact]
	public void AFarmsHarvestGrowsWithTimeUpToItsCapacity()
	{
		ServiceLocator.PvpManager = new PvpManager();
		HarvestComponent farm = Template("e_building_farm_01", "Harvest", new Dictionary<string, object> { { "HarvestResource", "e_resource_food" }, { "HarvestRate", 0.5 }, { "HarvestCapacity", 100 } }).GetComponent<HarvestComponent>();
		Map town = Town(TestGame.InitUserAnswer(), "farm_1", "e_building_farm_01", new Dictionary<string, object> { { "Harvest", new Dictionary<string, object> { { "LastHarvestTime", Now - 61 } } } });
		EntityPersistentData state = town.Fixtures["farm_1"];

		// 61 seconds at 0.5 per second gives 30.5, which reads as 30. 1000 seconds would give 500,
		// which is capped at the capacity of 100.
		Assert.Equal(30, farm.GetCurrentHarvestValue(state));
		state.Harvest.LastHarvestTime = Now - 1000;
		Assert.Equal(100, farm.GetCurrentHarvestValue(state));
	}

	[Fact]
	public void ABlessingKeepsTheServersElapsedTimeWhenTheClocksDifferAndEnds()
	{
		BlessComponent shrine = Template("e_building_shrine_01", "Bless", new Dictionary<string, object> { { "BlessDuration", 3600 } }).GetComponent<BlessComponent>();
		Dictionary<string, object> initUser = TestGame.InitUserAnswer();
		double sync = System.Convert.ToDouble((initUser["map"] as Dictionary<string, object>)["Sync"]);
		// This device's clock projects the server's time 500 seconds later than the server says (Sync).
		ServiceLocator.time.serverAbsoluteTimeInMilliseconds = (sync + 500) * 1000;
		ServiceLocator.time.updateTimers();
		Map town = Town(initUser, "shrine_1", "e_building_shrine_01", new Dictionary<string, object> { { "Blessing", new Dictionary<string, object> { { "BlessBeginTime", sync - 600 } } } });

		// The blessing began 600 seconds before Sync, so 3600 − 600 = 3000 remain. Measuring from
		// the device's projected time would give 2500 instead.
		Assert.Equal(3000, town.Fixtures["shrine_1"].Blessing.GetBlessTimeRemaining(shrine));
		// Setting the start 3601 seconds before Now places it one second past the 3600-second
		// duration.
		town.Fixtures["shrine_1"].Blessing.BlessBeginTime = Now - 3601;
		Assert.False(town.Fixtures["shrine_1"].Blessing.IsBlessActive(shrine));
	}
}
