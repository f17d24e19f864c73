/*
 * Gives a building an info button in its context menu and queues the info popup that matches its
 * template when pressed. Info tests template components, the template id and series ids in a fixed
 * order, so the first match wins, and falls back on the Inherits value. The chosen popup is then
 * initialised with the entity id, template and fixture data.
 */
using UnityEngine;
using System.Collections.Generic;

using UIState = GameController.UIState;

public class InfoInteraction : BaseInteraction {

	public override List<ContextMenuButton> GetContextMenuButtons() {
		List<ContextMenuButton> buttons = new List<ContextMenuButton>();

		// Show only after the building is built.
		if (this.gameObject.HasComponent<UpgradeInteraction>() &&
			GameState.Map.Fixtures [this.Controller.EntityId].Upgrade.UpgradeLevel == 0) {
			// Returns an empty list, not null, for a building at upgrade level zero. Buildings
			// without an UpgradeInteraction always get the button.
			return buttons;
		}

		GameObject btn = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuButton");
		btn.GetComponent<ContextMenuButton>().Init(this, "Info", JB.Loc("context_menu_info"), true);
		
		GameObject icon = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuIconInfo");
		btn.AddChild(icon);
		icon.transform.localPosition = new Vector3(0, 0, 0);
		icon.transform.localScale = Vector3.one;
		icon.GetComponent<UIWidget>().depth = 2;

		buttons.Add(btn.GetComponent<ContextMenuButton>());
		return buttons;
	}
	
	/// <summary>
	/// The order of the tests decides the popup; for example, a template with both HarvestComponent
	/// and ProcessingComponent gets MaterialsGenInfoPopup. The guildhall test matches any template
	/// id containing "guildhall", but only after the cauldron and event-state tests fail.
	/// </summary>
	public void Info()
	{
		InfoPopup infoPopup = null;
		
		GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.Controller.EntityTemplateId);
		if (entityTemplate.HasComponent<CauldronComponent> ()) {
			infoPopup = ServiceLocator.UIManager.QueuePopup<CauldronInfoPopup> ("CauldronInfoPopup");
		} 
		else if (entityTemplate.HasComponent<EventStateComponent> ()) {
			infoPopup = ServiceLocator.UIManager.QueuePopup<EventStateInfoPopup> ("EventStateInfoPopup");
		}
		else if (Controller.EntityTemplateId.Contains("guildhall")) {
			infoPopup = ServiceLocator.UIManager.QueuePopup<GuildHallInfoPopup> ("GuildHallInfoPopup");
		}
		else if (entityTemplate.HasComponent<HeroTrainComponent> ()) {
			infoPopup = ServiceLocator.UIManager.QueuePopup<QuartersInfoPopup> ("QuartersInfoPopup");
		}
		else if (entityTemplate.HasComponent<HarvestComponent> ()) {
			infoPopup = ServiceLocator.UIManager.QueuePopup<MaterialsGenInfoPopup> ("MaterialsGenInfoPopup");
		}
		else if (entityTemplate.HasComponent<ProcessingComponent> ()) {
			infoPopup = ServiceLocator.UIManager.QueuePopup<InnInfoPopup> ("InnInfoPopup");
		}
		else if (entityTemplate.HasComponent<GlobalBuffComponent> ()) {
			infoPopup = ServiceLocator.UIManager.QueuePopup<StatueInfoPopup> ("StatueInfoPopup");
		}
		else if (entityTemplate.HasComponent<HospitalComponent> ()) {
			infoPopup = ServiceLocator.UIManager.QueuePopup<HospitalInfoPopup>("HospitalInfoPopup");
		}
		else if (entityTemplate.HasComponent<PvpCraftingComponent> ()) {
			infoPopup = ServiceLocator.UIManager.QueuePopup<BarracksInfoPopup> ("WarCollegeInfoPopup");
		} 
		else if (entityTemplate.HasComponent<CombatAIComponent> ()) {
			infoPopup = ServiceLocator.UIManager.QueuePopup<DefenseInfoPopup> ("GatehouseInfoPopup");
		}
		else if (entityTemplate.GetSeriesId() == "e_building_upgradematerialvault"){
			infoPopup = ServiceLocator.UIManager.QueuePopup<WarehouseInfoPopup>("WarehouseInfoPopup");
		}
		else if (entityTemplate.GetSeriesId() == "e_building_coinvault"){
			infoPopup = ServiceLocator.UIManager.QueuePopup<CoinVaultInfoPopup>("CoinVaultInfoPopup");
		}
		else if (entityTemplate.HasComponent<ForgeComponent>())
		{
			infoPopup = ServiceLocator.UIManager.QueuePopup<ForgeInfoPopup>("ForgeInfoPopup");
		}
		else if (entityTemplate.HasComponent<BlackMarketComponent>())
		{
			infoPopup = ServiceLocator.UIManager.QueuePopup<BlackMarketInfoPopup>("BlackMarketInfoPopup");
		}
		else if (entityTemplate.HasComponent<EnchantmentComponent>())
		{
			infoPopup = ServiceLocator.UIManager.QueuePopup<EnchantmentInfoPopup>("EnchantmentInfoPopup");
		}
		else {
			// The fallback branch always assigns a popup: "e_building_armysize_base" gets the
			// garrison popup and any other Inherits value gets the recruit popup.
			switch (entityTemplate.Inherits()) {
			case "e_building_armysize_base":
				infoPopup = ServiceLocator.UIManager.QueuePopup<GarrisonInfoPopup> ("GarrisonInfoPopup");
				break;
			default:
				infoPopup = ServiceLocator.UIManager.QueuePopup<RecruitInfoPopup> ("RecruitInfoPopup");
				break;
			}
		}
		infoPopup.Init (this.Controller.EntityId, entityTemplate, Controller.FixtureData);
	}
}
