/*
 * Fills the upgrade popup for a harvesting building with its storage capacity and its hourly
 * output. It compares the HarvestComponent of the current template with that of the template it
 * upgrades into. Init runs the base setup first, so the inherited title, cost rows and capacity
 * bars already exist. It then tints the bars by resource type and fills the capacity and rate
 * labels and bars. It requests the resource icon asynchronously for two anchors, and finally tells
 * the UI manager the popup is ready.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class MaterialsGenUpgradePopup : UpgradePopup
{
	public UILabel RateLabel;
	public UIProgressBar CurrentRateBar;
	public UIProgressBar UpgradeRateBar;
	public GameObject RateIconAnchorGO;
	public GameObject CapacityIconAnchorGO;

	public override void Init(Dictionary<string, int> Costs, GameObject entityTemplate, UpgradeData persistentData, UpgradeInteraction interaction)
	{
		base.Init(Costs, entityTemplate, persistentData, interaction);

		// reset progress bars
		CurrentRateBar.value = 0f;
		CurrentRateBar.SyncDisplayValue();
		UpgradeRateBar.value = 0f;
		UpgradeRateBar.SyncDisplayValue();

		HarvestComponent harvest = entityTemplate.GetComponent<HarvestComponent>();
		UpgradeComponent upgrade = entityTemplate.GetComponent<UpgradeComponent>();
		// The next-level template is looked up by id and must also carry a HarvestComponent,
		// because the comparison reads its capacity and rate.
		GameObject upgradeTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(upgrade.UpgradeEntityTemplateId);
		HarvestComponent upgradeHarvest = upgradeTemplate.GetComponent<HarvestComponent>();

        Color color = new Color();

        // Only these two resource ids change the bar tint; any other resource keeps the colours
        // already set on the bar widgets.
        if(harvest.HarvestResource == "e_resource_upgradematerials") {
            color = new Color(159 / 255.0f, 219 / 255.0f, 237 / 255.0f);
            CurrentRateBar.foregroundWidget.color = color;
            CurrentCapacityBar.foregroundWidget.color = color;

            // The upgrade bars use the same RGB with alpha 125/255 (about 0.49), so the projected
            // fill shows as a translucent extension behind the solid current fill.
            color = new Color(159 / 255.0f, 219 / 255.0f, 237 / 255.0f, 125 / 255.0f);
            UpgradeRateBar.foregroundWidget.color = color;
            UpgradeCapacityBar.foregroundWidget.color = color;
        } else if (harvest.HarvestResource == "e_resource_food") {
			color = new Color(151 / 255.0f, 46 / 255.0f, 10 / 255.0f);
			CurrentRateBar.foregroundWidget.color = color;
			CurrentCapacityBar.foregroundWidget.color = color;

			color = new Color(151 / 255.0f, 46 / 255.0f, 10 / 255.0f, 125 / 255.0f);
			UpgradeRateBar.foregroundWidget.color = color;
			UpgradeCapacityBar.foregroundWidget.color = color;
		}

        // progress bars / labels / max (capacity)
        GameObject upgradeFinalTemplate = entityTemplate.GetAllEntityTemplatesInSeries().Last();
		HarvestComponent finalHarvest = upgradeFinalTemplate.GetComponent<HarvestComponent>();

		currentValue = harvest.HarvestCapacity;
		upgradeValue = upgradeHarvest.HarvestCapacity;
		// The maximum is the upgraded capacity, so the upgrade bar fills completely and the
		// current bar shows the ratio: 500 rising to 800 gives 0.625 and 1.
		maxValue = upgradeHarvest.HarvestCapacity;

		// This overload appends " + " and the difference, so 500 to 800 ends with "+ 300" after
		// the localized capacity text.
		SetUpgradeLabel(Capacity, JB.LocWithParams("upgrade_capacity_label", Hash.Create(new object[,] {
			{"resourceName", JB.Loc("{0}_title".Fmt(entityTemplate.GetEntityTemplateId()), "Buildings")},
			{"resourceCapacityNumber", currentValue.ToString("N0")}
			})), currentValue, upgradeValue);
		SetProgressBar(CurrentCapacityBar, UpgradeCapacityBar, currentValue, upgradeValue, maxValue);

		// progress bars / label / max (rate)
		currentValue = harvest.HarvestRate * 60 * 60;
		upgradeValue = upgradeHarvest.HarvestRate * 60 * 60;
		maxValue = upgradeHarvest.HarvestRate * 60 * 60;

		SetUpgradeLabel(RateLabel, JB.LocWithParams("rate_per_hour", Hash.Create(new object[,] {
			{"resourceName", JB.Loc(harvest.HarvestResource, "Resources")},
			{"rate", currentValue.ToString("N0")}
			})), currentValue, upgradeValue);

		// icon image
		GameObject resourceTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(harvest.HarvestResource, true);
		if(resourceTemplate != null) {
			AssetComponent resourceAsset = resourceTemplate.GetComponent<AssetComponent>();
			if(resourceAsset != null) {
				ServiceLocator.ResourceCache.Create(resourceAsset.Icon, gameObject, go=>{
					if (go == null) return; //item might have faded & be inactive

					// Unity's overloaded equality reports a destroyed popup as null, so an icon
					// that arrives after the popup is gone is destroyed instead of being left in
					// the scene.
					if (this == null) {
						Destroy(go);
					}
					else {
						RateIconAnchorGO.AddChild(go);
						go.transform.localPosition = Vector3.zero;
						go.transform.localScale = Vector3.one;
						// One depth above the rate label, so the icon draws over that label's
						// layer.
						go.GetComponent<UIWidget>().depth = RateLabel.depth + 1;
                        
                        // A clone goes to the capacity anchor, because one GameObject can have
                        // only one parent and the original already sits under the rate anchor.
                        GameObject assetIcon = GameObject.Instantiate(go);
						CapacityIconAnchorGO.AddChild(assetIcon);
						assetIcon.transform.localPosition = Vector3.zero;
						assetIcon.transform.localScale = Vector3.one;
						assetIcon.GetComponent<UIWidget>().depth = RateLabel.depth + 1;
                    }
				},false);
			}
		}

		// The rate bars are set after the icon request, so currentValue, upgradeValue and maxValue
		// still hold the hourly rates here; the callback does not change them.
		SetProgressBar(CurrentRateBar, UpgradeRateBar, currentValue, upgradeValue, maxValue);

		// notify that I'm available to be shown.
		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
