/*
 * UI test of clearing a rock. It touches the rock's point parsed from the dump and taps the first
 * context button. It checks the popup's 50 cost and 20 reward, confirms, and then checks the view,
 * the wallet and the map.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>Debris cleared from the board: its remove button, the popup with its cost and reward, the clearing.</summary>
public class TownExcavateTests
{
	[Fact]
	public void ARockIsClearedForItsCostAndGivesItsReward()
	{
		GameHost host = TestGame.StartInTown("upgrade.json");
		Match rock = Regex.Match(host.Show(), @"fixture fixture_rock \(e_debris_rock_01\) at (\d+) (\d+)");
		Assert.True(rock.Success, host.Show());
		host.Touch(new Vector2(float.Parse(rock.Groups[1].Value), float.Parse(rock.Groups[2].Value)));
		host.RunSeconds(1f);
		// The rock's only context button is named "0" and reads "Remove".
		Assert.Contains("ContextMenuRoot(Clone)/0/Text: Remove", host.Show());
		Assert.True(host.Tap("UI Roots/UI Root (HUD)/ContextMenuRoot(Clone)/0"));
		host.RunSeconds(1f);
		string popup = host.Show();
		Assert.Contains("ExcavatePopup(Clone)/TitleLabel: Clear the Rock?", popup);
		Assert.Contains("ExcavatePopup(Clone)/CostLabel: 50", popup);
		Assert.Contains("ExcavatePopup(Clone)/AmountLabel: 20", popup);

		Assert.True(host.Tap("UI Roots/UI Root (HUD)/ExcavatePopup(Clone)/Button1"));
		host.RunSeconds(1f);
		string cleared = host.Show();
		Assert.DoesNotContain("fixture_rock", cleared);
		// Clearing cost 50 gold, taking the wallet from 1000 to 950.
		Assert.Contains("CoinLabel: 950", cleared);
		// The reward of 20 raises the upgrade materials to 120, so the player had 100 before.
		Assert.Equal(120, GameState.Player.GetResourceValue("e_resource_upgradematerials"));
		// The fixture is gone both from the dump and from the map's fixture table.
		Assert.False(GameState.Map.Fixtures.ContainsKey("fixture_rock"));
		host.Quit();
	}
}
