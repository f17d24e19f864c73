using System;
using System.IO;
using System.Text.Json.Nodes;
using GameServer;
using Xunit;

/// <summary>The server stand-in keeps the town the building calls state, as the next InitUser reads it back.</summary>
public class TownServerTests
{
	internal static JsonObject Call(Services services, JsonObject account, string method, JsonObject args)
	{
		JsonObject top = new JsonObject
		{
			["Userid"] = account["platformUserId"].DeepClone(),
			["AuthHash"] = account["authHash"].DeepClone(),
			["Batch"] = new JsonObject { ["Calls"] = new JsonArray { new JsonObject { ["SequenceNum"] = 0, ["ServiceInvoked"] = method.Split('/')[0], ["MethodInvoked"] = method.Split('/')[1], ["Args"] = args } } }
		};
		return (services.Batch(top, false)["CallResponses"] as JsonArray)[0]["Data"] as JsonObject;
	}

	[Fact]
	public void APlacedBuildingIsPaidForTimedAndUpgradedInTheStateTheNextLoginReads()
	{
		string dir = Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));
		Services services = new Services(new Store(dir, Path.Combine(AppContext.BaseDirectory, "Data", "building.json")), new Settings { DataDir = dir });
		JsonObject account = services.CreateAccount(new System.Collections.Specialized.NameValueCollection { { "deviceId", "town-device" }, { "platformId", "android" } }, null);

		Assert.Null(Call(services, account, "MapService/PlaceFixture", new JsonObject { ["entityTemplateId"] = "e_building_armysize_00", ["entityId"] = "garrison", ["tileX"] = 60, ["tileY"] = -1 })["errorCode"]);
		long before = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000;
		Assert.Null(Call(services, account, "MapService/StartUpgradeFixture", new JsonObject { ["entityId"] = "garrison" })["errorCode"]);
		JsonObject state = Call(services, account, "UserService/InitUser", new JsonObject());
		JsonObject garrison = state["map"]["Fixtures"]["garrison"] as JsonObject;
		Assert.Equal("e_building_armysize_00", (string)garrison["Name"]);
		Assert.Equal(60, (int)garrison["PersistentData"]["Fixture"]["XPos"]);
		Assert.InRange((double)garrison["PersistentData"]["Upgrade"]["UpgradeCompleteTime"], before + 10, before + 12);
		Assert.Equal(800, (double)state["player"]["Wallet"]["e_resource_coin"]);

		Call(services, account, "MapService/CompleteUpgradeFixture", new JsonObject { ["entityId"] = "garrison" });
		garrison = Call(services, account, "UserService/InitUser", new JsonObject())["map"]["Fixtures"]["garrison"] as JsonObject;
		Assert.Equal("e_building_armysize_01", (string)garrison["Name"]);
		Assert.Equal(1, (double)garrison["PersistentData"]["Upgrade"]["UpgradeLevel"]);

		// The next level's upgrade: paid, and its completion raises the troop slots its trigger names.
		Call(services, account, "MapService/StartUpgradeFixture", new JsonObject { ["entityId"] = "garrison" });
		Call(services, account, "MapService/RushUpgradeFixture", new JsonObject { ["entityId"] = "garrison", ["instant"] = false });
		state = Call(services, account, "UserService/InitUser", new JsonObject());
		Assert.Equal("e_building_armysize_02", (string)state["map"]["Fixtures"]["garrison"]["Name"]);
		Assert.Equal(700, (double)state["player"]["Wallet"]["e_resource_coin"]);
		Assert.Equal(45, (double)state["player"]["Wallet"]["e_resource_premium"]);
		Assert.Equal(5, (double)state["player"]["Counters"]["ArmyMax"]);

		// Debris cleared: gone from the town, its cost paid and its reward given.
		Call(services, account, "MapService/PlaceFixture", new JsonObject { ["entityTemplateId"] = "e_debris_rock_01", ["entityId"] = "rock", ["tileX"] = 50, ["tileY"] = -4 });
		Assert.Null(Call(services, account, "MapService/ExcavateFixture", new JsonObject { ["entityId"] = "rock" })["errorCode"]);
		state = Call(services, account, "UserService/InitUser", new JsonObject());
		Assert.Null(state["map"]["Fixtures"]["rock"]);
		Assert.Equal(650, (double)state["player"]["Wallet"]["e_resource_coin"]);
		Assert.Equal(120, (double)state["player"]["Wallet"]["e_resource_upgradematerials"]);
		Assert.NotNull(Call(services, account, "MapService/ExcavateFixture", new JsonObject { ["entityId"] = "garrison" })["errorCode"]);

		// A shrine blessed: its charm paid, its blessing begun now.
		Call(services, account, "MapService/PlaceFixture", new JsonObject { ["entityTemplateId"] = "e_building_shrine_01", ["entityId"] = "shrine", ["tileX"] = 62, ["tileY"] = 3 });
		Assert.Null(Call(services, account, "MapService/BlessFixture", new JsonObject { ["entityId"] = "shrine" })["errorCode"]);
		state = Call(services, account, "UserService/InitUser", new JsonObject());
		Assert.InRange((double)state["map"]["Fixtures"]["shrine"]["PersistentData"]["Blessing"]["BlessBeginTime"], before, before + 5);
		Assert.NotNull(Call(services, account, "MapService/BlessFixture", new JsonObject { ["entityId"] = "garrison" })["errorCode"]);

		// A guild hall upgrade cancelled gives half its gold back; a destroyed building leaves the town.
		Call(services, account, "MapService/StartUpgradeFixture", new JsonObject { ["entityId"] = "fixture_guildhall" });
		Assert.Null(Call(services, account, "MapService/CancelUpgrade", new JsonObject { ["entityId"] = "fixture_guildhall" })["errorCode"]);
		Assert.Null(Call(services, account, "MapService/DestroyBuilding", new JsonObject { ["entityId"] = "shrine" })["errorCode"]);
		state = Call(services, account, "UserService/InitUser", new JsonObject());
		Assert.Equal(500, (double)state["player"]["Wallet"]["e_resource_coin"]);
		Assert.Equal(0, TownTemplates.Number(state["map"]["Fixtures"]["fixture_guildhall"]["PersistentData"]["Upgrade"] as JsonObject, "UpgradeCompleteTime"));
		Assert.Null(state["map"]["Fixtures"]["shrine"]);

		// A building the templates lack is refused.
		Assert.NotNull(Call(services, account, "MapService/PlaceFixture", new JsonObject { ["entityTemplateId"] = "e_building_none", ["entityId"] = "x", ["tileX"] = 1, ["tileY"] = 1 })["errorCode"]);
	}
}
