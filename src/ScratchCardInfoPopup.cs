using System;
using System.Collections.Generic;
using UnityEngine;

/**
 * This is a general info popup (like the gem shop's) designed for anything purchable
 * - Any popup should have an init method for passing in a UPT
 */
public class ScratchCardInfoPopup : PopupBehavior {
	/// <summary>
	/// Info popup for a scratch card: title, long description, the chase hero portrait and up to
	/// four sample prizes from the card's first GrantLoot trigger.
	/// </summary>
	public UILabel TitleLabel;
	public UILabel HeaderLabel;
	public UILabel PrizesLabel;
	public HeroPortrait ChasePortrait;
	public UIGrid PrizesGrid;
	
	protected string ScratchETID;

	public ScratchCardInfoPopup() {
	}
	
	// Passing in the entity_id that the purchase popup was called with
	public void Init(string entityTemplateId)
	{
		// Get entity templates
		GameObject sc = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId, false);
		// Kept so the rules popup opened from here can be initialised with the same card.
		ScratchETID = entityTemplateId;
		ShopItemConfigurationComponent sic = sc.GetComponent<ShopItemConfigurationComponent>();
		ScratchCardComponent scrapeCardComponent = sc.GetComponent<ScratchCardComponent>();
		// Assumes the card template has a ScratchCardComponent whose ChaseETID names an existing
		// template; a missing one throws here.
		GameObject chase = ServiceLocator.EntityTemplates.getEntityTemplateByName(scrapeCardComponent.ChaseETID, false);

		// Retrieve stats component (HeroChase)
		StatisticsComponent sct = chase.GetComponent<StatisticsComponent>();
		
		// Set Chase portrait
		if (sct != null) {
			ChasePortrait.InitWithStatsComp(sct, false);
		}

		// Set up Scrape rewards
		SetupChaseRewards(entityTemplateId);

		// Fill in Shop Item description
		TitleLabel.text = sic.Title;
		HeaderLabel.text = sic.LongDescription;
		PrizesLabel.text = JB.Loc(scrapeCardComponent.ChaseETID, "Classes");
		
		// tell the UI manager we have been loaded
		ServiceLocator.UIManager.OnPopupReady(this);
	}
	
	/// <summary>
	/// Swaps this popup for the rules popup; the rules popup is initialised before this one closes.
	/// </summary>
	public void OpenInfoPopup() {
		ScratchRulesPopup scratchRulePopup = ServiceLocator.UIManager.OpenPopupImmediate<ScratchRulesPopup>("ScratchRulesPopup", true, true);
		scratchRulePopup.Init(ScratchETID);
		Close();
	}
	
	/// <summary>
	/// Only the first OnSuccess trigger of type GrantLoot is shown, and at most four of its
	/// potential rewards; the outer break stops after that trigger.
	/// </summary>
	protected void SetupChaseRewards(string entityTemplateId)
	{
		// Get entity templates
		GameObject sc = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId, false);
		TriggerComponent trc = sc.GetComponent<TriggerComponent>();
		TriggerData[] triggers = trc.GetTriggersByKey("OnSuccess");
		foreach (var trigger in triggers) {
			if (trigger.ActionType == "GrantLoot") {
				int count = 0;
				GameObject loot = ServiceLocator.EntityTemplates.getEntityTemplateByName(trigger.ActionKey, false);
				RollComponent rc = loot.GetComponent<RollComponent>();
				foreach (var reward in rc.PotentalRewards) {
					// A reward type other than ResourceGrant or HeroGrant leaves the item with no
					// MessageType, so the entry shows no icon.
					InboxItem iitem = new InboxItem();
					if (reward.Type == "ResourceGrant") {
						iitem.Args = new Dictionary<string, object>();
						iitem.Args["Resource"] = reward.Key;
						iitem.Args["Quantity"] = reward.Quantity;
						iitem.MessageType = "ResourceGrant";
					} else if (reward.Type == "HeroGrant") {
						// A throwaway hero entity is created only to carry evolve and promote
						// levels into the preview.
						GameObject DummyHero = ServiceLocator.EntityTemplates.createEntityByName(reward.Key, false);
						EntityPersistentData epd = DummyHero.GetData();
						epd.Stats.EvolveLevel = reward.Evolve;
						epd.Stats.EquipmentLevel = reward.Promote;
						iitem.Hero = epd;
						iitem.MessageType = "HeroGrant";
					}
					
					GameObject entryPrefab = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ScratchEntry");
					
					ScratchEntry se = entryPrefab.GetComponent<ScratchEntry>();
					// Null parent and owned=true: preview entries show full colour and never look
					// up the parent's key type.
					se.InitAsInboxItem(null, entityTemplateId, 0, true, iitem);
					
					PrizesGrid.AddChild(entryPrefab.transform);					
					entryPrefab.transform.localScale = Vector3.one;
					
					count++;
					
					// Caps the preview at four entries, e.g. six potential rewards show only the
					// first four.
					if (count >= 4) {
						break;
					}
				}
				break;
			}
		}
	}
}
