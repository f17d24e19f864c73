using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>The town's resources as a player meets them: producers harvested, storage caps, exchange and refills.</summary>
public class ResourceTests
{
	const string Hud = "UI Roots/UI Root (HUD)/HUD(Clone)/";

	/// <summary>Touches the fixture at the point show gives for it.</summary>
	static void TouchFixture(GameHost host, string entityId)
	{
		Match at = Regex.Match(host.Show(), "fixture " + entityId + @" \([^)]*\) at (\d+) (\d+)");
		Assert.True(at.Success, host.Show());
		host.Touch(new Vector2(float.Parse(at.Groups[1].Value), float.Parse(at.Groups[2].Value)));
	}

	[Fact]
	public void TouchingAFullProducerCollectsUpToTheCapAndThenShowsTheFullMessage()
	{
		GameHost host = TestGame.StartInTown("harvest.json");

		// The full farm's 500 food: the HUD counts up to it.
		TouchFixture(host, "fixture_farm");
		host.RunSeconds(2f);
		Assert.Contains(Hud + "FoodLabel: 1,000/5000", host.Show());

		// It fills again with time (a unit a second).
		host.RunSeconds(5f);
		TouchFixture(host, "fixture_farm");
		host.RunSeconds(2f);
		Assert.Matches(@"FoodLabel: 1,00[5-9]/5000", host.Show());

		// The mine's 1,000 gold meets a cap 500 away: 500 of it is collected, then the gold storage is full.
		TouchFixture(host, "fixture_coinmine");
		host.RunSeconds(2f);
		Assert.Contains(Hud + "CoinLabel: 5,000", host.Show());
		TouchFixture(host, "fixture_coinmine");
		host.RunSeconds(0.3f);
		Assert.Contains("FlyupText(Clone)/Text: Your gold storage is full! Build a vault to store more gold.", host.Show());
		Assert.Contains(Hud + "CoinLabel: 5,000", host.Show());
		host.Quit();
	}
}
