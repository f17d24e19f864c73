/*
 * Opens the jobs board from the forge's context menu, reached by touching the town at a fixed
 * screen point. It then runs the crypt job until both of today's tries are used and buys the tries
 * back. Each run spends 5 of the 10 energy shown in the Mats status. The run's find is read from
 * the result popup and matched as either gems or gold, since the server's draw decides which.
 */
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>The crypt's jobs board: a job run for the forge's energy, its find from the server, tries bought back.</summary>
public class JobTests
{
	const string H = "UI Roots/UI Root (HUD)/";
	const string Job = H + "JobsPopup(Clone)/Scroll/Grid/e_job_crypt_01/";

	[Fact]
	public void AJobFindsTheServersDrawUntilTodaysTriesAreUsedThenTriesAreBoughtForGems()
	{
		GameHost host = TestGame.StartInTown("crypt.json");
		host.Touch(new Vector2(924, 341));
		host.RunSeconds(0.5f);
		Assert.True(host.Tap(H + "ContextMenuRoot(Clone)/ContextForge"), host.Show());
		Assert.True(host.RunUntil(() => host.Show().Contains(Job + "TriesLeftLabel: Tries: 2/2"), 5f), host.Show());
		Assert.Contains(H + "JobsPopup(Clone)/Mats/Status: 10/10", host.Show());

		// Counts down the tries left that each result popup reports: 1 after the first run, 0
		// after the second.
		for (int tries = 1; tries >= 0; tries--)
		{
			Assert.True(host.Tap(Job + "StartButton"));
			Assert.True(host.RunUntil(() => Regex.IsMatch(host.Show(), Regex.Escape(H + "JobCompletePopup(Clone)/Result/Label: You found ") + "(Gems|Gold)!"), 5f), host.Show());
			Assert.Contains(H + "JobCompletePopup(Clone)/TriesLabel: Tries left today: " + tries, host.Show());
			// A tap outside closes the result once it has opened.
			Assert.True(host.RunUntil(() => !host.Tap(H + "JobCompletePopup(Clone)/ClickInterceptor(Clone)") && !host.Show().Contains("(JobCompletePopup)"), 5f), host.Show());
		}
		Assert.Contains(H + "JobsPopup(Clone)/Mats/Status: 0/10", host.Show());
		Assert.Contains(Job + "TriesEmptyLabel: 0/2", host.Show());

		Assert.True(host.Tap(Job + "StartButton"));
		Assert.True(host.RunUntil(() => host.Show().Contains(H + "DefaultPopup(Clone)/TitleLabel: No tries left"), 5f), host.Show());
		// Button1 buys the tries back for gems, which the board shows as 2/2 again.
		Assert.True(host.Tap(H + "DefaultPopup(Clone)/Button1"));
		Assert.True(host.RunUntil(() => host.Show().Contains(Job + "TriesLeftLabel: Tries: 2/2"), 5f), host.Show());
		host.Quit();
	}
}
