/*
 * Shows what an event-state upgrade grants and what it costs. The description lists the buffs of
 * the upgrade target, separated by blank lines. The first two cost entries are written as
 * owned/required amounts. OnUpgrade starts the upgrade directly and closes the popup only on
 * success.
 */
using System.Collections.Generic;

using UnityEngine;

public class EventStateUpgradePopup : UpgradePopup
{
	public UILabel Description;

	public override void Init(Dictionary<string, int> Costs, GameObject entityTemplate, UpgradeData persistentData, UpgradeInteraction interaction)
	{
		base.Init(Costs, entityTemplate, persistentData, interaction);

		UpgradeComponent upgradeComp = entityTemplate.GetComponent<UpgradeComponent>();
		this.Description.text = string.Join("\n\n", ServiceLocator.BuffManager.DescribeBuffsUsingLocKeys(upgradeComp.UpgradeEntityTemplateId).ToArray());

		// Only two requirement labels exist, so entries after the second, in the dictionary's
		// enumeration order, are not shown. Owning 1,200 of a 1,000 cost shows 1,200/1,000.
		int index = 0;
		foreach (KeyValuePair<string, int> pair in Costs)
		{
			if (index == 0)
			{
				ReqLabel1.text = GameState.Player.GetResourceValue(pair.Key).ToString("N0") + "/" + pair.Value.ToString("N0");
			}
			else if (index == 1)
			{
				ReqLabel2.text = GameState.Player.GetResourceValue(pair.Key).ToString("N0") + "/" + pair.Value.ToString("N0");
			}
			else
			{
				break;
			}

			index++;
		}
		ServiceLocator.UIManager.OnPopupReady(this);
	}

	public override void OnUpgrade()
	{
		// The popup stays open when StartUpgrade returns false.
		if (Interaction.StartUpgrade())
		{
			Close();
		}
	}
}
