using UnityEngine;

/// <summary>
/// Guild hall info popup: the population cap and the share of coins and materials protected.
/// </summary>
public class GuildHallInfoPopup : InfoPopup
{
	public UILabel GoldProtectedLabel;
	public UILabel ArchonProtectedLabel;

	public override void Init(string entityId, GameObject entityTemplate, EntityPersistentData persistentData)
	{
		base.Init(entityId, entityTemplate, persistentData);

		currentValue = GameState.Player.GetCounterValue("PopulationMax");
		Capacity.text = JB.LocWithParams("info_pop_cap", Hash.Create("cap", currentValue.ToString("N0")));

		ResourceProtectionComponent protection = entityTemplate.GetComponent<ResourceProtectionComponent>();
		// Protection is a 0-1 share; shown as a percentage.
		double coinProtected = protection.CoinProtected * 100;
		double materialsProtected = protection.MaterialsProtected * 100;
		GoldProtectedLabel.text = JB.LocWithParams("building_gold_protected", "Buildings", Hash.Create("percentage", coinProtected.ToString("N0")));
		ArchonProtectedLabel.text = JB.LocWithParams("building_archon_protected", "Buildings", Hash.Create("percentage", materialsProtected.ToString("N0")));

		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
