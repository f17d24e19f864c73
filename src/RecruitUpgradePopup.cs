/*
 * Upgrade popup for the recruitment building that shows hero tiers unlocked as a row of flags. The
 * level-00 template gets a rebuild title and button caption, and shows its own icon instead of the
 * next level's.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class RecruitUpgradePopup : UpgradePopup
{
	public GameObject FlagRoot;
	public GameObject[] Flags;
    public UILabel Description;

	public override void Init(Dictionary<string, int> Costs, GameObject entityTemplate, UpgradeData persistentData, UpgradeInteraction interaction)
	{
		base.Init(Costs, entityTemplate, persistentData, interaction);

        if (entityTemplate.GetEntityTemplateId() == "e_building_recruitment_00")
        {
            Title.text = JB.Loc("upgrade_initial_oathstone", "Buildings");
			UpgradeButton.GetComponentInChildren<UILabel>().text = JB.Loc("rebuild_label");
        }

		// progress bars / labels / max
		currentValue = persistentData.UpgradeLevel + 1;
		upgradeValue = currentValue + 1;
		
		// This uses the string overload, so no numeric difference is appended; only the localized
		// tier text follows the colour tag.
		SetUpgradeLabel(Capacity, string.Empty, JB.LocWithParams("info_hero_tiers_unlocked", Hash.Create(new object[,] {
			{"tier", upgradeValue.ToString("N0")}
		})));
		
		if(Flags != null) {
			for(int i=0; i < Flags.Length; i++) {
				// Only the first upgradeValue flags are active; with 6 flags and 4 tiers, flags 0
				// to 3 show.
				Flags[i].SetActive(i < upgradeValue);
			}
		}
		
		if(FlagRoot != null) {
			// Shifts the flag row 12 units per inactive flag to keep the visible flags aligned; 6
			// flags and 4 tiers give x = 24.
			FlagRoot.transform.setLocalX((float)(Flags.Length - upgradeValue) * 12f);
		}
        
        if (Description != null)
            Description.text = JB.Loc(entityTemplate.GetEntityTemplateId() + "_desc", "Buildings");
        
        // notify that I'm available to be shown.
        ServiceLocator.UIManager.OnPopupReady(this);
	}

    public override void SetIcon(GameObject entityTemplate, GameObject upgradeEntityTemplate)
    {
        // The base version shows the next level's icon; for the level-00 template the current
        // template is passed in both slots instead.
        if (entityTemplate.GetEntityTemplateId() == "e_building_recruitment_00")
            base.SetIcon(entityTemplate, entityTemplate);
        else
            base.SetIcon(entityTemplate, upgradeEntityTemplate);
    }
}
