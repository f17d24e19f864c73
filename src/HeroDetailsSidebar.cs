/*
 * Shows one player hero's details in three panels (portrait, stats, traits) and switches between
 * tabs through three toggles. Setup stores the hero id and must run before any refresh method.
 * Each refresh looks the hero up again by that id in the player's heroes, fetches its template's
 * StatisticsComponent and re-feeds only the panels it names.
 */
using UnityEngine;

public class HeroDetailsSidebar : MonoBehaviour {
	public HeroPortraitPanel PortraitPanel;
	public HeroStatsPanel StatsPanel;
	public HeroTraitsPanel TraitsPanel;
	public UIToggle StatsToggle;
	public UIToggle TraitsToggle;
	public UIToggle PortraitToggle;
	
	protected string entityId;
	
	/// <summary>
	/// Full initialization. The portrait panel gets Init, which reloads the portrait, and the stats
	/// panel receives true as its last argument where the refresh methods pass false.
	/// </summary>
	public void Setup(string entityId) {
		this.entityId = entityId;
		EntityPersistentData playerEntityData = GameState.Player.Heroes[entityId];
		
		GameObject heroEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(playerEntityData.EntityTemplateId);
		StatisticsComponent templateStats = heroEntityTemplate.GetComponent<StatisticsComponent>();
		this.PortraitPanel.Init(playerEntityData, templateStats);
		this.StatsPanel.Setup(playerEntityData.EntityTemplateId, playerEntityData.Stats, templateStats, true);
		this.TraitsPanel.Setup(playerEntityData.EntityTemplateId, entityId, templateStats);
	}
	
	/// <summary>
	/// Re-reads the hero so changes in game state show. The portrait panel only gets Refresh with
	/// the new stats, so its portrait image is not reloaded.
	/// </summary>
	public void RefreshAll() {
		EntityPersistentData playerEntityData = GameState.Player.Heroes[entityId];
		
		GameObject heroEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(playerEntityData.EntityTemplateId);
		StatisticsComponent templateStats = heroEntityTemplate.GetComponent<StatisticsComponent>();
		this.PortraitPanel.Refresh(playerEntityData.Stats);
		this.StatsPanel.Setup(playerEntityData.EntityTemplateId, playerEntityData.Stats, templateStats, false);
		this.TraitsPanel.Setup(playerEntityData.EntityTemplateId, entityId, templateStats);
	}
	
	public void RefreshTraits() {
		EntityPersistentData playerEntityData = GameState.Player.Heroes[entityId];
		
		GameObject heroEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(playerEntityData.EntityTemplateId);
		StatisticsComponent templateStats = heroEntityTemplate.GetComponent<StatisticsComponent>();
		this.TraitsPanel.Setup(playerEntityData.EntityTemplateId, entityId, templateStats);
	}
	
	public void RefreshStats() {
		EntityPersistentData playerEntityData = GameState.Player.Heroes[entityId];
		
		GameObject heroEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(playerEntityData.EntityTemplateId);
		StatisticsComponent templateStats = heroEntityTemplate.GetComponent<StatisticsComponent>();
		this.PortraitPanel.Refresh(playerEntityData.Stats);
		this.StatsPanel.Setup(playerEntityData.EntityTemplateId, playerEntityData.Stats, templateStats, false);
	}
	
	/// <summary>
	/// Flips the toggle rather than setting it on, and does nothing while the toggle's own
	/// GameObject is inactive. The other two tab methods follow the same rule.
	/// </summary>
	public void ShowPortraitTab() {
		if (this.PortraitToggle.gameObject.activeSelf) {
			this.PortraitToggle.value = !this.PortraitToggle.value;
		}		
	}
	
	public void ShowStatsTab() {
		if (this.StatsToggle.gameObject.activeSelf) {
			this.StatsToggle.value = !this.StatsToggle.value;
		}
	}
	
	public void ShowTraitsTab() {
		if (this.TraitsToggle.gameObject.activeSelf) {
			this.TraitsToggle.value = !this.TraitsToggle.value;
		}
	}
}
