/*
 * Shows army and leader capacity now and after the upgrade. Current caps come from the player's
 * ArmyMax and LeaderMax counters, not from the template. The upgraded caps add every
 * IncrementCounter trigger for those keys that fires on upgrade completion. Each cap gets an
 * increment label and a progress bar scaled to its upgraded value.
 */
using UnityEngine;

public class GarrisonUpgradePopup : UpgradePopup
{
	public UILabel TroopLabel;

	public UILabel LeaderLabel;

	public UIProgressBar CurrentLeaderBar;

	public UIProgressBar UpgradeLeaderBar;

	public override void Init(System.Collections.Generic.Dictionary<string, int> Costs, GameObject entityTemplate, UpgradeData persistentData, UpgradeInteraction interaction)
	{
		base.Init(Costs, entityTemplate, persistentData, interaction);

		var tc = entityTemplate.GetComponent<TriggerComponent>();
		var onUpgradeTriggers = tc.GetTriggersByKey("OnUpgradeComplete");

		var currentCap = (int)GameState.Player.GetCounterValue("ArmyMax");
		var currentLeaderCap = (int)GameState.Player.GetCounterValue("LeaderMax");
		var upgradedCap = currentCap;
		var upgradedLeaders = currentLeaderCap;

		// A null or empty trigger list leaves both upgraded caps equal to the current ones, so no
		// increment is shown.
		if (onUpgradeTriggers != null && onUpgradeTriggers.Length > 0)
		{
			for (int i = 0; i < onUpgradeTriggers.Length; i++)
			{
				var trigger = onUpgradeTriggers[i];

				if (trigger != null && trigger.ActionType == "IncrementCounter")
				{
					if (trigger.ActionKey == "ArmyMax")
					{
						// Quantities are truncated to int and summed, so two +5 triggers give +10.
						upgradedCap += (int)trigger.ActionQuantity;
					}

					if (trigger.ActionKey == "LeaderMax")
					{
						upgradedLeaders += (int)trigger.ActionQuantity;
					}
				}
			}
		}

		var incrementText = string.Empty;
		var numTroopIncrement = upgradedCap - currentCap;
		if (numTroopIncrement > 0)
		{
			incrementText = " [22FF8E]+ " + numTroopIncrement.ToString("N0");
		}

		// The label reads the counter again without the int cast, while the increment uses the int
		// values.
		TroopLabel.text = JB.LocWithParams("max_troop_slots_label", Hash.Create("number", GameState.Player.GetCounterValue("ArmyMax").ToString("N0"), "incrementText", incrementText));

		incrementText = string.Empty;
		var numLeaderIncrement = upgradedLeaders - currentLeaderCap;
		if (numLeaderIncrement > 0)
		{
			incrementText = " [22FF8E]+ " + numLeaderIncrement.ToString("N0");
		}

		LeaderLabel.text = JB.LocWithParams("max_leader_slots_label", Hash.Create("number", GameState.Player.GetCounterValue("LeaderMax").ToString("N0"), "incrementText", incrementText));

		this.SetProgressBar(CurrentLeaderBar, UpgradeLeaderBar, currentLeaderCap, upgradedLeaders, upgradedLeaders);
		this.SetProgressBar(CurrentCapacityBar, UpgradeCapacityBar, currentCap, upgradedCap, upgradedCap);
		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
