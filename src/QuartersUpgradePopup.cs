/*
 * Shows a hero-training building's upgrade as a rise in the maximum hero level, comparing
 * HeroTrainComponent.MaxLevel on the current and the next template after the base popup setup. The
 * primary attribute selects both the localization key for the text and the icon sprite.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class QuartersUpgradePopup : UpgradePopup
{
	public UISprite AttributeIcon;
	public UILabel QuartersCapLabel;

	public override void Init(Dictionary<string, int> Costs, GameObject entityTemplate, UpgradeData persistentData, UpgradeInteraction interaction)
	{
		base.Init(Costs, entityTemplate, persistentData, interaction);

		HeroTrainComponent trainComp = entityTemplate.GetComponent<HeroTrainComponent>();
		UpgradeComponent upgrade = entityTemplate.GetComponent<UpgradeComponent>();
		GameObject upgradeTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(upgrade.UpgradeEntityTemplateId);
		HeroTrainComponent upgradeTrainComp = upgradeTemplate.GetComponent<HeroTrainComponent>();
		GameObject upgradeFinalTemplate = entityTemplate.GetAllEntityTemplatesInSeries().Last();

		currentValue = trainComp.MaxLevel;
		upgradeValue = upgradeTrainComp.MaxLevel;
		double diff = upgradeValue - currentValue;
		string increment = string.Empty;
		// The increment text appears only when the level rises. For example, 20 to 25 yields "
		// [22FF8E]+5" with a colour tag, while an equal or lower level leaves it empty.
		if (diff > 0) {
			increment = " [22FF8E]+" + diff.ToString("N0");
		}

		Capacity.text = JB.LocWithParams("info_train_upgrade_{0}".Fmt(trainComp.PrimaryAttribute), Hash.Create(new object[,] {
			{"maxlevel", currentValue.ToString("N0")},
			{"incrementText",increment}
			}));

		AttributeIcon.spriteName = ServiceLocator.HeroManager.MapAttributeToIcon(trainComp.PrimaryAttribute);

		// progress bars / labels / max (capacity)
		SetProgressBar(CurrentCapacityBar, UpgradeCapacityBar, currentValue, upgradeValue, upgradeValue);

        // notify that I'm available to be shown.
        ServiceLocator.UIManager.OnPopupReady(this);
	}
}
