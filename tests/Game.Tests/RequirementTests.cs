/*
 * Unit tests of RequirementCollection against a player loaded from the test game's init-user
 * answer. One test checks that a consuming requirement passes, takes its amount on Process and
 * then fails. The other checks that an OrPairId lets a passing requirement cover a failing
 * partner. Req builds one requirement's dictionary, and Collection registers several of them under
 * one name through Initialize. Each test loads the player before calling Check, because Check
 * reads that player's resources.
 */
using System.Collections.Generic;
using Xunit;

public class RequirementTests : GameTest
{
	/// <summary>
	/// Builds the dictionary Initialize reads for one requirement. The OrPairId key is added only
	/// when a pair is given, so unpaired requirements carry no such key at all.
	/// </summary>
	static Dictionary<string, object> Req(string type, string counter, string check, double value, string orPair = null)
	{
		Dictionary<string, object> req = new Dictionary<string, object> { { "Type", type }, { "CounterName", counter }, { "CheckType", check }, { "Value", value } };
		if (orPair != null)
		{
			req["OrPairId"] = orPair;
		}
		return req;
	}

	static RequirementCollection Collection(string name, params Dictionary<string, object>[] reqs)
	{
		RequirementCollection collection = new RequirementCollection();
		// Initialize takes a map from a collection name to its list of requirements. Check and
		// Process are then called with that same name.
		collection.Initialize(new Dictionary<string, object> { { name, new List<object>(reqs) } });
		return collection;
	}

	[Fact]
	public void ConsumeRequirementPassesOnTheServerStateThenConsumesAndThenFails()
	{
		Player p = TestGame.LoadPlayer(TestGame.InitUserAnswer());
		RequirementCollection build = Collection("Build",
			Req(Requirement.CONSUME_RESOURCE_REQUIREMENT, "e_resource_coin", ">=", 600),
			Req(Requirement.RESOURCE_REQUIREMENT, "e_resource_food", ">=", 500));

		Assert.True(build.Check("Build").Success);
		build.Process("Build");
		// The 600 coins were consumed and 400 remain, so the player started with 1000. Food was
		// only checked, not consumed, so it stays at 500.
		Assert.Equal(400, p.GetResourceValue("e_resource_coin"));
		Assert.Equal(500, p.GetResourceValue("e_resource_food"));

		// A second check now compares 400 against 600, so only the coin requirement is reported as
		// failed.
		RequirementCheckResult again = build.Check("Build");
		Assert.False(again.Success);
		Assert.Equal("e_resource_coin", Assert.Single(again.FailedRequirements).CounterName);
	}

	[Fact]
	public void AFailedRequirementIsForgivenWhenItsOrPairPasses()
	{
		TestGame.LoadPlayer(TestGame.InitUserAnswer());
		RequirementCollection either = Collection("Unlock",
			Req(Requirement.RESOURCE_REQUIREMENT, "e_resource_premium", ">=", 100, "pay"),
			Req(Requirement.RESOURCE_REQUIREMENT, "e_resource_coin", ">=", 1000, "pay"));
		RequirementCollection neither = Collection("Unlock",
			Req(Requirement.RESOURCE_REQUIREMENT, "e_resource_premium", ">=", 100, "pay"),
			Req(Requirement.RESOURCE_REQUIREMENT, "e_resource_coin", ">", 1000, "pay"));

		// Coin is exactly 1000. In "either", ">= 1000" passes and forgives the failed premium
		// check in the same "pay" pair. In "neither", "> 1000" also fails, so both members of the
		// pair fail and nothing is forgiven.
		Assert.True(either.Check("Unlock").Success);
		Assert.False(neither.Check("Unlock").Success);
	}
}
