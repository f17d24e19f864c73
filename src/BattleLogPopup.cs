/*
 * Builds the battle log popup: four win and loss summary labels from the player's stats, then one
 * row per battle result, newest first. Each result picks a victory or defeat row prefab and is set
 * up through BattleLogEntry.Setup with this popup as parent, so a row can close it. Each row is
 * then parented under the grid, and the grid is repositioned once all rows are in. UIManager is
 * told the popup is ready only after every row exists.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleLogPopup : PopupBehavior 
{
	public UILabel Title;

	public UILabel DefensesWonLabel;
	public UILabel DefensesLostLabel;
	public UILabel AttacksWonLabel;
	public UILabel AttacksLostLabel;

	public UIGrid ScrollPanel;
	public UILabel BodyLabel;
	
	public void Setup(List<PvpBattleResult> battleLog)
	{
		Title.text = JB.Loc("battle_log_title");

		int defenseWins = GameState.Player.GetDefenseWins();
		int defenseLosses = GameState.Player.GetDefenseLosses();
		int attackWins = GameState.Player.GetAttackWins();
		int attackLosses = GameState.Player.GetAttackLosses();

		DefensesWonLabel.text = JB.LocWithParams("battle_log_defenses_won",
				Hash.Create("number", defenseWins.ToString("N0")));

		DefensesLostLabel.text = JB.LocWithParams("battle_log_defenses_loss",
				Hash.Create("number", defenseLosses.ToString("N0")));

		AttacksWonLabel.text = JB.LocWithParams("battle_log_attacks_won",
				Hash.Create("number", attackWins.ToString("N0")));

		AttacksLostLabel.text = JB.LocWithParams("battle_log_attacks_loss",
				Hash.Create("number", attackLosses.ToString("N0")));

		// The empty-log message depends on the count before filtering, so a log holding only guild
		// members' attacks shows no rows and no message.
		if (battleLog.Count == 0)
		{
			BodyLabel.gameObject.SetActive(true);
		}
		else
		{
			BodyLabel.gameObject.SetActive(false);
		}

		// Sorts the caller's list in place.
		battleLog.Sort(CompareEntriesByTime);

		foreach (PvpBattleResult result in battleLog)
		{
			// Attacks by members of the player's own guild are left out.
			if (GameState.Player.Guild != null && GameState.Player.Guild.GetGuildMember(result.AttackerId) != null)
				continue;

			// A positive defender trophy change counts as a won defense.
			bool victory = result.DefenderTrophyDelta > 0;
			string prefabPath = victory ? "DefenseVictoryItem" : "DefenseDefeatItem";
			GameObject item = ServiceLocator.ResourceCache.FetchPrefabFromDisk(prefabPath);
			BattleLogEntry component = item.GetComponent<BattleLogEntry>();
			component.Setup(this, result, victory);
			item.GetComponent<UIDragScrollView>().scrollView = ScrollPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
			ScrollPanel.gameObject.AddChild(item);
			item.transform.localScale = Vector3.one;
        }
		ScrollPanel.Reposition();
		
		ServiceLocator.UIManager.OnPopupReady(this);
	}

	public static int CompareEntriesByTime(PvpBattleResult a, PvpBattleResult b)
	{
		int ta = System.Convert.ToInt32(a.BattleTimestamp);
		int tb = System.Convert.ToInt32(b.BattleTimestamp);
		// Descending order: a later timestamp sorts first, so timestamps 200 and 100 give -1.
		if (ta > tb) return -1;
		if (tb > ta) return 1;
		return 0;
	}

	public void ShowDefenses()
	{
		MapScene map = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
		// Opens the configure-defense popup for the first fixture with a DefensiveInteraction and
		// closes this popup; if no fixture has one, nothing happens.
		foreach (InteractionController interactionController in map.FixtureControllers)
		{
			if (interactionController.gameObject.HasComponent<DefensiveInteraction>())
			{
				ConfigureDefensePopup defensePopup = ServiceLocator.UIManager.OpenPopupImmediate<ConfigureDefensePopup>("ConfigureDefensePopup", true, true);
				defensePopup.Setup(interactionController);
				Close();
				break;
			}
		}
	}
}
