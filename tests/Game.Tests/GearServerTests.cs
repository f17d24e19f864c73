using System;
using System.IO;
using System.Text.Json.Nodes;
using GameServer;
using Xunit;

/// <summary>The server stand-in's gear, enchantment and research rules refuse what the player cannot pay or has not earned.</summary>
public class GearServerTests
{
	[Fact]
	public void CraftingEnchantingPromotingAndResearchAreRefusedWithoutWhatTheyTake()
	{
		string dir = Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));
		Services services = new Services(new Store(dir, Path.Combine(AppContext.BaseDirectory, "Data", "gear.json")), new Settings { DataDir = dir });
		JsonObject account = services.CreateAccount(new System.Collections.Specialized.NameValueCollection { { "deviceId", "gear-device" }, { "platformId", "android" } }, null);
		Func<string, JsonObject, bool> refused = (method, args) => TownServerTests.Call(services, account, method, args)["errorCode"] != null;

		// Three ingots make one helm (two each); the second craft is short and takes nothing.
		Assert.False(refused("UserService/CraftResource", new JsonObject { ["resource"] = "e_item_fighter_helm_01" }));
		Assert.True(refused("UserService/CraftResource", new JsonObject { ["resource"] = "e_item_fighter_helm_01" }));
		Assert.True(refused("HeroService/EquipGear", new JsonObject { ["id"] = "hero_fighter", ["gear"] = "e_item_rogue_mask_01", ["slot"] = 0 }));
		// The fighter wears nothing yet: no promotion.
		Assert.True(refused("HeroService/PromoteHero", new JsonObject { ["id"] = "hero_fighter" }));
		// 15 shards and no gear given up do not pay the hood's second level (20).
		Assert.True(refused("EnchantmentService/EnchantGear", new JsonObject { ["heroID"] = "hero_magician", ["gearSlot"] = 0, ["selectedGearToConsume"] = new JsonObject(), ["catalystEtID"] = "", ["protectionEtID"] = "" }));
		// Research runs once at a time and is not done before its time unless rushed.
		JsonObject research = new JsonObject { ["buildingId"] = "fixture_lab", ["researchToStart"] = "e_research_pvp_01" };
		Assert.False(refused("ResearchService/StartResearch", research));
		Assert.True(refused("ResearchService/StartResearch", (JsonObject)research.DeepClone()));
		Assert.True(refused("ResearchService/CompleteResearch", new JsonObject { ["buildingId"] = "fixture_lab", ["researchToComplete"] = "e_research_pvp_01", ["isRush"] = false }));

		JsonObject player = TownServerTests.Call(services, account, "UserService/InitUser", new JsonObject())["player"] as JsonObject;
		Assert.Equal(800, (double)player["Wallet"]["e_resource_coin"]);
		Assert.Equal(50, (double)player["Wallet"]["e_resource_upgradematerials"]);
		Assert.Equal(15, (double)player["Wallet"]["e_resource_enchantment_material"]);
		Assert.Equal("e_item_iron_ingot", (string)player["Inventory"][0]["Name"]);
		Assert.Equal(1, (double)player["Inventory"][0]["PersistentData"]["Resource"]["quantity"]);
		Assert.Null(player["Counters"]["e_item_pvp_01_level"]);
	}
}
