/*
 * Opens a quest's details from the HUD's quest button and plays the quest through taps with waits,
 * reading state from the Show text and directly from GameState.Player and
 * ServiceLocator.QuestManager. The wolves quest needs a hero in its first task and 5 energy spent
 * in its second before Start takes it. The bandits quest's task is a fight paid in energy, after
 * which the quest completes and goes on cooldown.
 */
using Xunit;

/// <summary>The quests from the HUD, from a town with two heroes and 10 energy (quest.json).</summary>
public class QuestTests
{
	const string Hud = "UI Roots/UI Root (HUD)/";
	const string Details = Hud + "QuestDetailsNew(Clone)/";

	/// <summary>
	/// Fails with the path and the whole shown UI when the tap misses, then waits so the next
	/// screen can appear.
	/// </summary>
	static void Tap(GameHost host, string path, float wait = 1f)
	{
		Assert.True(host.Tap(path), path + "\n" + host.Show());
		host.RunSeconds(wait);
	}

	static GameHost OpenQuest(string quest)
	{
		GameHost host = TestGame.StartInTown("quest.json");
		Tap(host, Hud + "HUD(Clone)/QuestButton", 2f);
		Tap(host, Details + "Sidebar/Scroll/Grid/quest_item_" + quest);
		return host;
	}

	[Fact]
	public void AQuestStartedWithAHeroAndEnergyEndsInItsRewards()
	{
		GameHost host = OpenQuest("e_quest_wolves");
		Assert.Contains(Details + "TitleLabel: Wolves at the Mill", host.Show());
		Assert.Contains(Details + "Tasks/Task1/Passive/Label: Spend 5 Energy", host.Show());
		Tap(host, Details + "Tasks/Task0/TaskButton");
		Tap(host, Hud + "QuestHeroSelectPopup(Clone)/Scroll/Grid/QuestHero_e_hero_fighter_male");
		Tap(host, Details + "Tasks/Task1/Passive/SpendButton");
		// The spend takes 5 of the starting 10 energy at once, before the quest has started.
		Assert.Equal(5, GameState.Player.GetResourceValue("e_resource_energy"));
		Assert.Contains(Details + "Tasks/Task0/TaskButton/Label: Aldo Brand", host.Show());
		Tap(host, Details + "StartRoot/StartButton", 2f);
		Assert.DoesNotContain("(QuestDetailsPopup)", host.Show());
		Assert.True(ServiceLocator.QuestManager.IsQuestInProgress("e_quest_wolves"));

		host.RunSeconds(10f);
		Tap(host, Hud + "HUD(Clone)/QuestButton", 2f);
		Tap(host, Details + "CompleteButton", 2f);
		Assert.Contains(Hud + "QuestRewardsPopup(Clone)/SuccessLabel: Success!", host.Show());
		Tap(host, Hud + "QuestRewardsPopup(Clone)/DoneButton");
		// The quest's outro (a narration trigger of its OnSuccess) follows its rewards.
		const string Narration = Hud + "QuestNarrationPopup(Clone)/NarrativeRoot/";
		Assert.Contains(Narration + "TitleText: Wolves at the Mill", host.Show());
		Assert.Contains(Narration + "BodyText: The wolves flee into the hills", host.Show());
		Tap(host, Narration + "NextButton");
		Assert.DoesNotContain("(QuestNarrationPopup)", host.Show());
		// The coin label is read only after the narration has closed, with the rewards granted.
		Assert.Contains(Hud + "HUD(Clone)/CoinLabel: 1,200", host.Show());
		host.Quit();
	}

	[Fact]
	public void AQuestWithoutItsHeroDoesNotStartAndTooLittleEnergyIsRefused()
	{
		GameHost host = OpenQuest("e_quest_wolves");
		// Energy drops from 10 to 2, below the 5 the task asks, so the spend is refused and leaves
		// 2.
		GameState.Player.GrantResource("e_resource_energy", -8);
		Tap(host, Details + "Tasks/Task1/Passive/SpendButton");
		Assert.Contains("FlyupText(Clone)/Text: Not enough Energy", host.Show());
		Assert.Equal(2, GameState.Player.GetResourceValue("e_resource_energy"));

		// Back at 10 the spend goes through, but no hero was chosen, so Start leaves the details
		// open and the quest not in progress.
		GameState.Player.GrantResource("e_resource_energy", 8);
		Tap(host, Details + "Tasks/Task1/Passive/SpendButton");
		host.Tap(Details + "StartRoot/StartButton");
		host.RunSeconds(1f);
		Assert.Contains("(QuestDetailsPopup)", host.Show());
		Assert.False(ServiceLocator.QuestManager.IsQuestInProgress("e_quest_wolves"));
		host.Quit();
	}

	[Fact]
	public void ARepeatableQuestsFightAgainstTheComputerWonWithItsEnergyPaidCompletesTheQuestUntilItsCooldown()
	{
		GameHost host = OpenQuest("e_quest_bandits");
		Assert.Contains(Details + "Tasks/Task0/Passive/SpendButton/Label: Fight", host.Show());
		Tap(host, Details + "Tasks/Task0/Passive/SpendButton", 2f);
		// The Fight spend takes 3 of the 10 energy, the same 3 the entry screen shows as its
		// FoodCostLabel.
		Assert.Equal(7, GameState.Player.GetResourceValue("e_resource_energy"));
		// The fight's entry screen (its combat template's ShowEntryScreen) waits for its Fight button.
		const string Entry = Hud + "PVEViewOpponentHUD(Clone)/";
		Assert.True(host.RunUntil(() => host.Show().Contains(Entry + "HeaderRoot/TitleLabel: Bandits on the Road"), 20f), host.Show());
		Assert.Contains(Entry + "FooterRoot/FoodCostLabel: 3", host.Show());
		Tap(host, Entry + "FooterRoot/FightButton");
		// The fight is given up to 90 seconds; the wait ends when the victory popup's Done button
		// takes a tap.
		Assert.True(host.RunUntil(() => host.Tap(Hud + "PVPVictoryPopupNew(Clone)/DoneButton"), 90f), host.Show());
		Assert.True(host.RunUntil(() => host.Show().Contains(Hud + "HUD(Clone)/CoinLabel: 1,100"), 10f), host.Show());

		// Back in town the starter offer shows, and the quest's details, left open through the fight, show again.
		host.RunSeconds(2f);
		// Closes whichever of the offer and the details shows, one per pass, until neither takes a
		// tap.
		while (host.Tap(Hud + "LTOPopup(Clone)/CloseButton") || host.Tap(Details + "CloseButton"))
		{
			host.RunSeconds(1f);
		}
		Tap(host, Hud + "HUD(Clone)/QuestButton", 2f);
		Tap(host, Details + "CompleteButton", 2f);
		Tap(host, Hud + "QuestRewardsPopup(Clone)/DoneButton");
		// Gems read 55 once the completion's rewards are taken.
		Assert.Contains(Hud + "HUD(Clone)/PremiumLabel: 55", host.Show());
		// A repeatable quest comes back once its collection's cooldown has passed.
		Assert.True(ServiceLocator.QuestManager.IsQuestOnCoolDown("e_quest_bandits"));
		Assert.DoesNotContain("e_quest_bandits", ServiceLocator.QuestManager.GetAvailableQuests());
		host.Quit();
	}
}
