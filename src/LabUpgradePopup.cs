/*
 * Sets the research lab popup's unlockable item scale to half, lets the base popup build, then
 * fills the attack unit upgrade label with a fixed localized text.
 */
using System.Collections.Generic;
using UnityEngine;

public class LabUpgradePopup : UpgradePopup
{
	public UILabel AttackUnitUpgradeLabel;

	public override void Init(Dictionary<string, int> Costs, GameObject entityTemplate, UpgradeData persistentData, UpgradeInteraction interaction)
	{
		// Assigned before base.Init, so the value is already in place while base initialization
		// runs.
		UnlockableItemScale = 0.5f;
		base.Init(Costs, entityTemplate, persistentData, interaction);

		AttackUnitUpgradeLabel.text = JB.Loc("lab_building_research_levels", "Buildings");

		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
