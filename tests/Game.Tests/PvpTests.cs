using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>PvP as players reach it: the leaderboard of the players one server keeps.</summary>
public class PvpTests
{
	[Fact]
	public void TheLeaderboardRanksThePlayersOfTheServerByTrophies()
	{
		string dir = Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));
		string server = Path.Combine(dir, "server");
		// Brom plays first; Ada, a new player of the same server, opens the leaderboard from her HUD.
		TestGame.StartGame(TestGame.RunServer(server, "pvp-brom.json"), Path.Combine(dir, "brom")).Quit();
		GameHost host = TestGame.StartGame(TestGame.RunServer(server, "pvp-ada.json"), Path.Combine(dir, "ada"));

		Assert.True(host.Tap("UI Roots/UI Root (HUD)/HUD(Clone)/PvpLeaderboardButton"));
		Assert.True(host.RunUntil(() => host.Show().Contains("TrophyLabel"), 5f), host.Show());
		string board = host.Show();
		host.Quit();

		Assert.Contains("(PvpLeaderboardPopup)", board);
		// The rows in rank order, each with its player's name, rank and trophies.
		Assert.True(Regex.IsMatch(board, "PlayerName: Brom\n.*PlayerRank: 1\n.*TrophyLabel: 300\n.*PlayerName: Ada\n.*PlayerRank: 2\n.*TrophyLabel: 120\n", RegexOptions.Singleline), board);
		Assert.Contains("AttacksLabel: Attacks won: 7", board);
	}
}
