/*
 * UI tests of moving and converting buildings. GarrisonPoint reads the garrison's screen point
 * from the dump. The move tests select the garrison with a touch, drag it from that point, and
 * compare both its new screen point and its stored XPos. A free spot accepts the move, while the
 * guild hall's spot sends it back. The statue test runs its own server so that, after the
 * conversion and a fresh login, the missing statue and the refund are read back from the server.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// A selected building dragged across the board: to a free tile it moves, onto another building it is refused; a
/// statue converted leaves the town for its refund.
/// </summary>
public class TownMoveTests
{
	/// <summary>
	/// Reads the garrison's "at X Y" screen point from the dump. If the garrison line is missing,
	/// the assertion fails with the dump as its message.
	/// </summary>
	static Vector2 GarrisonPoint(GameHost host)
	{
		Match garrison = Regex.Match(host.Show(), @"fixture fixture_garrison \(e_building_armysize_01\) at (\d+) (\d+)");
		Assert.True(garrison.Success, host.Show());
		return new Vector2(float.Parse(garrison.Groups[1].Value), float.Parse(garrison.Groups[2].Value));
	}

	[Fact]
	public void ASelectedGarrisonDraggedToFreeGroundMovesThere()
	{
		GameHost host = TestGame.StartInTown("upgrade.json");
		Vector2 from = GarrisonPoint(host);
		host.Touch(from);
		host.RunSeconds(1f);
		// The garrison must be selected by the earlier touch before the drag moves it. The drag
		// ends offset by (210, -90) from the start.
		host.Drag(from, from + new Vector2(210f, -90f));
		host.RunSeconds(1f);

		Vector2 to = GarrisonPoint(host);
		// The check only asks that the garrison moved at least 100 in x and 20 in the negative y
		// direction, not that it reached an exact point.
		Assert.True(to.x > from.x + 100f && to.y < from.y - 20f, from + " -> " + to);
		Assert.Contains("ContextMenuHeader(Clone): Garrison - Level 1", host.Show());
		FixtureData moved = GameState.Map.Fixtures["fixture_garrison"].Fixture;
		// 60 is the XPos the garrison keeps when a move is refused, as the next test shows. A
		// changed XPos proves the map itself was updated.
		Assert.NotEqual(60, moved.XPos);
		host.Quit();
	}

	[Fact]
	public void AGarrisonDroppedOnTheGuildHallIsRefusedAndGoesBack()
	{
		GameHost host = TestGame.StartInTown("upgrade.json");
		Vector2 from = GarrisonPoint(host);
		Match hall = Regex.Match(host.Show(), @"fixture fixture_guildhall \(e_building_guildhall_01\) at (\d+) (\d+)");
		host.Touch(from);
		host.RunSeconds(1f);
		host.Drag(from, new Vector2(float.Parse(hall.Groups[1].Value), float.Parse(hall.Groups[2].Value)));
		host.RunSeconds(1f);
		// A further touch at a fixed screen point comes before the garrison's position is read
		// again.
		host.Touch(new Vector2(1100f, 650f));
		host.RunSeconds(1f);

		Assert.Equal(from, GarrisonPoint(host));
		// After the refused drop, the garrison is back at both its original screen point and its
		// stored XPos of 60.
		Assert.Equal(60, GameState.Map.Fixtures["fixture_garrison"].Fixture.XPos);
		host.Quit();
	}

	[Fact]
	public void AStatueConvertedLeavesTheTownForItsRefund()
	{
		const string Hud = "UI Roots/UI Root (HUD)/";
		// This test starts its own server in a fresh folder, because the check after the restart
		// needs the server's copy of the town.
		string dir = Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));
		string url = TestGame.RunServer(Path.Combine(dir, "server"), "statue.json");
		GameHost host = TestGame.StartGame(url, Path.Combine(dir, "client"));
		Match statue = Regex.Match(host.Show(), @"fixture fixture_statue \(e_building_statue_01_tier1_attack_str\) at (\d+) (\d+)");
		host.Touch(new Vector2(float.Parse(statue.Groups[1].Value), float.Parse(statue.Groups[2].Value)));
		host.RunSeconds(1f);
		Assert.True(host.Tap(Hud + "ContextMenuRoot(Clone)/ContextGlobalBuffBuilding"), host.Show());
		host.RunSeconds(1f);
		string popup = host.Show();
		Assert.Contains("StatueCreatedPopup(Clone)/CreatedDescriptionLabel: +10% Strength", popup);
		Assert.Contains("StatueCreatedPopup(Clone)/CreatedRefundTextLabel: 250", popup);
		Assert.True(host.Tap(Hud + "StatueCreatedPopup(Clone)/CreatedConvertRootGO/ConvertButton"));
		// The statue disappears and the 250 refund brings the coins to 1,250. Both conditions must
		// hold within 5 seconds.
		Assert.True(host.RunUntil(() => !host.Show().Contains("fixture_statue") && host.Show().Contains("CoinLabel: 1,250"), 5f), host.Show());
		host.RunSeconds(3f);
		host.Quit();

		// The next login reads the town without it and the wallet with the refund.
		host = TestGame.StartGame(url, Path.Combine(dir, "client"));
		Assert.DoesNotContain("fixture_statue", host.Show());
		Assert.Contains("CoinLabel: 1,250", host.Show());
		host.Quit();
	}
}
