using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>The town's views and touches as a player reaches them: the HUD's buttons and the board's fixtures.</summary>
public class ViewTests
{
	const string Hud = "UI Roots/UI Root (HUD)/HUD(Clone)/";

	/// <summary>The HUD button's tap opens the popup showing that label, and the popup's close button closes it.</summary>
	static void OpenAndClose(GameHost host, string button, string popup, string label)
	{
		Assert.True(host.Tap(Hud + button));
		host.RunSeconds(0.5f);
		Assert.Contains("(" + popup + ")", host.Show());
		Assert.Contains(label, host.Show());
		Assert.True(host.Tap("UI Roots/UI Root (HUD)/" + popup + "(Clone)/CloseButton"));
		host.RunSeconds(0.5f);
	}

	[Fact]
	public void TheHudOpensTheBuildMenuTheShopAndTheGoldTipAndATouchOnTheGuildHallShowsItsButtons()
	{
		GameHost host = TestGame.StartInTown("town.json");

		OpenAndClose(host, "BuildButton", "BuildPopup", "BuildPopup(Clone)/ShopTitle: Build");
		OpenAndClose(host, "ShopButton", "ShopPopup", "ShopPopup(Clone)/Coins: 1,000");
		Assert.DoesNotContain("popup:", host.Show());
		// The gold's tip reads the figures the HUD computes.
		Assert.True(host.Tap(Hud + "CoinRootGO"));
		host.RunSeconds(0.5f);
		Assert.Contains("HUD(Clone)/CoinTooltipValue: Gold: 1,000", host.Show());

		// The point show gives for the guild hall selects it: its header and its interactions' buttons.
		Match hall = Regex.Match(host.Show(), @"fixture fixture_guildhall \(e_building_guildhall_01\) at (\d+) (\d+)");
		Assert.True(hall.Success, host.Show());
		Vector2 point = new Vector2(float.Parse(hall.Groups[1].Value), float.Parse(hall.Groups[2].Value));
		host.Touch(point);
		host.RunSeconds(0.5f);
		string selected = host.Show();
		Assert.Contains("ContextMenuHeader(Clone): Guild Hall - Level 1", selected);
		Assert.Contains("ContextInfo/Text: Info", selected);
		Assert.Contains("ContextUpgrade/Text: Upgrade", selected);

		// Empty ground deselects it.
		host.Touch(new Vector2(1100f, 650f));
		host.RunSeconds(0.5f);
		Assert.DoesNotContain("ContextInfo", host.Show());
		host.Quit();
	}

	[Fact]
	public void ADragOnEmptyGroundScrollsTheBoardAndTheFixtureFollowsTheFinger()
	{
		GameHost host = TestGame.StartInTown("town.json");
		Vector2 before, after;
		Assert.True(GameHost.FixturePoint(GameHost.FindDerived("InteractionController")[0], out before));

		host.Drag(new Vector2(900f, 500f), new Vector2(850f, 520f));
		host.RunSeconds(1f);

		Assert.True(GameHost.FixturePoint(GameHost.FindDerived("InteractionController")[0], out after));
		Assert.True(after.x < before.x && after.y > before.y, before + " -> " + after);
		// A swipe that started on no fixture selects none.
		Assert.DoesNotContain("ContextMenuRoot", host.Show());
		host.Quit();
	}
}
