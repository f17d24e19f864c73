/*
 * Fills the barracks upgrade popup with the storage-slot change from this level to the next, and
 * with icons and names of the shop items that the next level unlocks. Init first lets the base
 * popup set up. It then reads slot counts from the current and next-level templates and writes the
 * capacity label and bar. Finally it builds one icon per newly unlocked item under UnlockRoot.
 * OnUpgrade puts a warning popup in front of tryUpgrade while the building is crafting.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class BarracksUpgradePopup : UpgradePopup
{
	public override void Init(Dictionary<string, int> Costs, GameObject entityTemplate, UpgradeData persistentData, UpgradeInteraction interaction)
	{
		base.Init(Costs, entityTemplate, persistentData, interaction);
		var barracks = entityTemplate.GetComponent<PvpCraftingComponent>();
		var upgradeComp = entityTemplate.GetComponent<UpgradeComponent>();
		var upgradeBuildingTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(upgradeComp.UpgradeEntityTemplateId);
		var nextBarracks = upgradeBuildingTemplate.GetComponent<PvpCraftingComponent>();
		var lastBarracks = entityTemplate.GetAllEntityTemplatesInSeries().Last();
		var maxBarracks = lastBarracks.GetComponent<PvpCraftingComponent>();

		currentValue = barracks.StorageSlots;
		upgradeValue = nextBarracks.StorageSlots;
		// The bar's maximum is the next level's slot count, not the last level in the series.
		maxValue = upgradeValue;

		// Increment text appears only for a gain: 10 slots rising to 14 shows 10 with +4. An equal
		// or lower next value passes an empty increment.
		if (currentValue < upgradeValue)
		{
			var numUnitIncrement = upgradeValue - currentValue;
			Capacity.text = JB.LocWithParams("max_attack_units", "Buildings", Hash.Create("number", currentValue.ToString("N0"), "incrementText", " [22FF8E]+" + numUnitIncrement.ToString("N0")));
		}
		else
		{
			Capacity.text = JB.LocWithParams("max_attack_units", "Buildings", Hash.Create("number", currentValue.ToString("N0"), "incrementText", string.Empty));
		}
		SetProgressBar(CurrentCapacityBar, UpgradeCapacityBar, currentValue, upgradeValue, maxValue);

		var shopItems = new List<string>();
		for (int i = 0; i < nextBarracks.Shop.Count; i++)
		{
			var itemTemplateId = nextBarracks.Shop[i];
			// A fresh parameter set is built for each item, so the level added below never reaches
			// the next item's first check.
			var requirementParams = new Dictionary<string, object>();
			requirementParams["BuildingID"] = this.Interaction.Controller.EntityId;

			var item = ServiceLocator.EntityTemplates.getEntityTemplateByName(itemTemplateId);
			var shopComp = item.GetComponent<ShopComponent>();
			// An item is kept only when its Locked check fails with just the building id and then
			// succeeds once the next upgrade level is added, so it is the level change that flips
			// the result.
			if (shopComp.ShopRequirements.Check("Locked", null, requirementParams).Success)
			{
				continue;
			}

			// The level the building reaches after this upgrade, passed as a double.
			requirementParams["BuildingLevel"] = persistentData.UpgradeLevel + 1d;
			if (!shopComp.ShopRequirements.Check("Locked", null, requirementParams).Success)
			{
				continue;
			}

			var assetComp = item.GetComponent<AssetComponent>();
			var chiclet = EmptyChiclet.Create();
			chiclet.Background.gameObject.SetActive(false);
			chiclet.Border.gameObject.SetActive(false);
			chiclet.UpdateDepth(10);
			chiclet.SetIcon(assetComp.Icon, -15);
			this.UnlockRoot.AddChild(chiclet.gameObject);

			chiclet.gameObject.transform.localPosition = Vector3.zero;
			// Icons are placed left to right, 65 units apart, by how many were already placed: 0,
			// 65, 130 and so on, each scaled to 0.85.
			chiclet.gameObject.transform.setLocalX(shopItems.Count * 65f);
			chiclet.gameObject.transform.localScale = new Vector3(0.85f, 0.85f, 1.0f);

			shopItems.Add(JB.Loc(itemTemplateId, "Items"));
		}
		// Item names are joined with commas. When nothing unlocks, the label is hidden instead.
		if (shopItems.Count > 0)
		{
			SetUpgradeLabel(this.UnlockLabel, JB.Loc("upgrade_unlock") + " ", string.Join(",", shopItems.ToArray()));
		}
		else
		{
			this.UnlockLabel.gameObject.SetActive(false);
		}

		ServiceLocator.UIManager.OnPopupReady(this);
	}

	public override void OnUpgrade()
	{
		// While crafting, the upgrade goes through a two-button warning whose upgrade button names
		// tryUpgrade on this popup. Otherwise it runs at once.
		if (this.Interaction.Controller.IsPvpCrafting())
		{
			var popup = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup");
			popup.Setup2Buttons(JB.Loc("armory_upgrade_creature_warn_title"), JB.Loc("armory_upgrade_creature_warn_body"), "cancel", "upgrade", this, null, "tryUpgrade");
		}
		else
		{
			this.tryUpgrade();
		}
	}

	public UILabel UnlockLabel;

	public GameObject UnlockRoot;
}
