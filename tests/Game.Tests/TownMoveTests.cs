using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>A selected building dragged across the board: to a free tile it moves, onto another building it is refused.</summary>
public class TownMoveTests
{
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
		host.Drag(from, from + new Vector2(210f, -90f));
		host.RunSeconds(1f);

		Vector2 to = GarrisonPoint(host);
		Assert.True(to.x > from.x + 100f && to.y < from.y - 20f, from + " -> " + to);
		Assert.Contains("ContextMenuHeader(Clone): Garrison - Level 1", host.Show());
		FixtureData moved = GameState.Map.Fixtures["fixture_garrison"].Fixture;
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
		host.Touch(new Vector2(1100f, 650f));
		host.RunSeconds(1f);

		Assert.Equal(from, GarrisonPoint(host));
		Assert.Equal(60, GameState.Map.Fixtures["fixture_garrison"].Fixture.XPos);
		host.Quit();
	}
}
