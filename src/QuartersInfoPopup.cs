using UnityEngine;

/// <summary>
/// Training quarters info popup: the highest level heroes of its attribute can be trained to.
/// </summary>
public class QuartersInfoPopup : InfoPopup
{
	public UISprite AttributeIcon;

	public override void Init(string entityId, GameObject entityTemplate, EntityPersistentData persistentData)
	{
		base.Init(entityId, entityTemplate, persistentData);
		HeroTrainComponent trainComp = entityTemplate.GetComponent<HeroTrainComponent>();
		currentValue = trainComp.MaxLevel;
		capacityValue = trainComp.MaxLevel;
		Capacity.text = JB.LocWithParams("info_train_upgrade_{0}".Fmt(trainComp.PrimaryAttribute), Hash.Create("maxlevel", currentValue.ToString("N0"), "incrementText", string.Empty));
		AttributeIcon.spriteName = ServiceLocator.HeroManager.MapAttributeToIcon(trainComp.PrimaryAttribute);
		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
