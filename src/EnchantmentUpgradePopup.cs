/*
 * Shows the enchantment level capacity now and after the upgrade, read from the current and
 * next-level templates. The unlock label states the next level's capacity. The bar's maximum is
 * the next level's capacity, so the upgraded value is the largest given to the bars.
 */
using System.Collections.Generic;

using UnityEngine;

public class EnchantmentUpgradePopup : UpgradePopup
{
	public UILabel UnlockLabel;

	public GameObject UnlockRoot;

	public override void Init(Dictionary<string, int> Costs, GameObject entityTemplate, UpgradeData persistentData, UpgradeInteraction interaction)
	{
		base.Init(Costs, entityTemplate, persistentData, interaction);

		var enchantmentComp = entityTemplate.GetComponent<EnchantmentComponent>();
		var upgradeComp = entityTemplate.GetComponent<UpgradeComponent>();
		var upgradeBuildingTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(upgradeComp.UpgradeEntityTemplateId);
		var nextEnchantment = upgradeBuildingTemplate.GetComponent<EnchantmentComponent>();

		double currentEnchantCap = enchantmentComp.EnchantmentLevelCapacity;
		double upgradeEnchantCap = nextEnchantment.EnchantmentLevelCapacity;
		double maxCap = upgradeEnchantCap;

		var increment = string.Empty;
		double increase = upgradeEnchantCap - currentEnchantCap;
		// Increment text is set only for a positive increase: 3 rising to 5 shows +2, and equal
		// values show nothing.
		if (increase > 0)
		{
			increment = " [22FF8E]+ " + increase.ToString("N0");
		}

		this.SetProgressBar(this.CurrentCapacityBar, this.UpgradeCapacityBar, currentEnchantCap, upgradeEnchantCap, maxCap);
		Capacity.text = JB.LocWithParams("e_building_enchantment_capacity_upgrade", "Buildings", Hash.Create("capacity", currentEnchantCap.ToString("N0"), "increase", increment));
		// The unlock label names the upgraded capacity, not the difference.
		UnlockLabel.text = JB.LocWithParams("e_building_enchantment_unlock", "Buildings", Hash.Create("capacity", upgradeEnchantCap.ToString("N0")));

		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
