using UnityEngine;

/// <summary>
/// Recruitment building info popup: the hero tiers unlocked at its level, one flag a tier.
/// </summary>
public class RecruitInfoPopup : InfoPopup
{
	public GameObject[] Flags;
	public GameObject FlagRoot;

	public override void Init(string entityId, GameObject entityTemplate, EntityPersistentData persistentData)
	{
		base.Init(entityId, entityTemplate, persistentData);

		// Each upgrade level unlocks one more tier; level 0 (or a building without upgrades) has the
		// first.
		int level = persistentData.Upgrade != null ? persistentData.Upgrade.UpgradeLevel : 0;
		currentValue = level + 1;
		Capacity.text = JB.LocWithParams("info_hero_tiers_unlocked", Hash.Create("tier", currentValue.ToString("N0")));

		if (Flags != null)
		{
			for (int i = 0; i < Flags.Length; i++)
			{
				Flags[i].SetActive(i < currentValue);
			}
			if (FlagRoot != null)
			{
				FlagRoot.transform.setLocalX((float)(Flags.Length - currentValue) * 12f);
			}
		}

		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
