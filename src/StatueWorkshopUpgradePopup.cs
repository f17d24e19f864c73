/*
 * Statue workshop upgrade popup that uses the shared base setup with larger unlockable items and a
 * fixed localized label, then signals it is ready.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class StatueWorkshopUpgradePopup : UpgradePopup
{
    public UILabel AttackUnitUpgradeLabel;
	
	public override void Init(Dictionary<string, int> Costs, GameObject entityTemplate, UpgradeData persistentData, UpgradeInteraction interaction)
    {
		// Must be set before base.Init, which reads UnlockableItemScale while building the unlock
		// list; 0.35 replaces the default 0.25.
		UnlockableItemScale = 0.35f;
        base.Init(Costs, entityTemplate, persistentData, interaction);
        AttackUnitUpgradeLabel.text = JB.Loc("statue_building_levels", "Buildings");
        
        // notify that I'm available to be shown.
        ServiceLocator.UIManager.OnPopupReady(this);
    }
}
