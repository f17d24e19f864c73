/*
 * UI test of blessing the shrine. It finds the shrine's screen point by matching the fixture line
 * in host.Show() and touches it. It then taps the bless context button and confirms the popup that
 * shows a price of 1. Touching the shrine again shows the running timer, and a second bless
 * attempt gets only a flyup message, because no charm is left.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>The shrine blessed from its context button: the confirm popup, the charm paid, the blessing's timer.</summary>
public class TownBlessTests
{
	[Fact]
	public void TheShrineIsBlessedForACharmAndShowsItsTimerAndASecondBlessingWantsAnotherCharm()
	{
		GameHost host = TestGame.StartInTown("upgrade.json");
		Match shrine = Regex.Match(host.Show(), @"fixture fixture_shrine \(e_building_shrine_01\) at (\d+) (\d+)");
		Assert.True(shrine.Success, host.Show());
		// The "at X Y" numbers in the dump are parsed into a screen point. The same point is
		// reused for the second touch.
		Vector2 point = new Vector2(float.Parse(shrine.Groups[1].Value), float.Parse(shrine.Groups[2].Value));
		host.Touch(point);
		host.RunSeconds(1f);
		Assert.True(host.Tap("UI Roots/UI Root (HUD)/ContextMenuRoot(Clone)/ContextBless"), host.Show());
		host.RunSeconds(1f);
		string popup = host.Show();
		Assert.Contains("DefaultPopup(Clone)/TitleLabel: Bless the shrine?", popup);
		Assert.Contains("DefaultPopup(Clone)/PriceRoot/PriceLabel: 1", popup);
		Assert.True(host.Tap("UI Roots/UI Root (HUD)/DefaultPopup(Clone)/Button1"));
		host.RunSeconds(1f);
		// The one charm was paid for the blessing, which leaves zero.
		Assert.Equal(0, GameState.Player.GetResourceValue("e_resource_statue_powerup"));

		host.Touch(point);
		host.RunSeconds(1f);
		Assert.Contains("ContextBless/ContextMenuIconStatueActivate(Clone)/Timer: 1m", host.Show());
		Assert.True(host.Tap("UI Roots/UI Root (HUD)/ContextMenuRoot(Clone)/ContextBless"));
		host.RunSeconds(0.2f);
		Assert.Contains("FlyupText(Clone)/Text: You need a blessing charm.", host.Show());
		// Without a charm the game shows the flyup text and never opens the confirm popup.
		Assert.DoesNotContain("DefaultPopup", host.Show());
		host.Quit();
	}
}
