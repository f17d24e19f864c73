/*
 * Finishes PvP unit crafting at registered war college fixtures as server time passes, and refunds
 * units on request. Update walks the registered ids and, for each fixture on the player map,
 * claims every finished unit at the front of its queue. Each claim queues a transaction, and the
 * UI is refreshed once per fixture. Claim and refund both note whether the item was the active one
 * before changing the crafting data, then let RemoveFromProduction restart the timer of the next
 * queued unit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PvpCraftingManager : BaseUpdateable
{
	/// <summary>
	/// Entity ids that Update polls, filled only by RegisterWarCollege.
	/// </summary>
	private List<string> WarCollegeIds;

	public PvpCraftingManager()
	{
		WarCollegeIds = new List<string>();

		QueueForUpdates();
	}

	public override int FrameFrequency
	{
		get
		{
			return 0;
		}
	}

	public override string Name
	{
		get
		{
			return "PvpCraftingManager";
		}
	}

	/// <summary>
	/// No duplicate check: a repeated id is polled twice per Update, and IsRegistered lets callers
	/// check first.
	/// </summary>
	public void RegisterWarCollege(string entityId)
	{
		WarCollegeIds.Add(entityId);
	}

	public bool IsRegistered(string entityId)
	{
		return WarCollegeIds.Contains(entityId);
	}

	public override void Update(int delta)
	{
		foreach (string warCollegeId in WarCollegeIds)
		{
			if (GameState.PlayerMap.Fixtures.ContainsKey(warCollegeId))
			{
				bool refreshUI = false;
				EntityPersistentData warCollegeData = GameState.PlayerMap.Fixtures[warCollegeId];
				CraftingProgressData currentUnit = warCollegeData.PvpCrafting.ActiveProduction;
				// Claims units in queue order and stops at the first unfinished one, or when
				// ActiveProduction becomes null.
				while (currentUnit != null)
				{
					GameObject unit = ServiceLocator.EntityTemplates.getEntityTemplateByName(currentUnit.ItemName, false);
					// Both values are in seconds, which is why server milliseconds are divided by
					// 1000 below; for example, a start of 1000 plus a process time of 60 completes
					// at 1060.
					double completeTime = unit.GetComponent<ShopComponent>().ProcessTime + currentUnit.CraftStartTime;

					if (ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d > completeTime)
					{
						refreshUI = true;

						ClaimProduction(warCollegeData, currentUnit.ItemName, completeTime);
					}
					else
					{
						break;
					}

					// Re-read because ClaimProduction changed the crafting data, and the next unit
					// may already be finished too.
					currentUnit = warCollegeData.PvpCrafting.ActiveProduction;
				}

				if (refreshUI)
				{
					RefreshUI(warCollegeData);
				}
			}
		}
	}

	public void ClaimProduction(EntityPersistentData warCollegeData, string entityTemplateId, double completeTime)
	{
		PvpCraftingComponent pvpCrafting = ServiceLocator.EntityTemplates.getEntityTemplateByName(warCollegeData.EntityTemplateId, false).GetComponent<PvpCraftingComponent>();
		// Read before FinishCrafting alters the crafting data.
		bool isActiveProduction = warCollegeData.PvpCrafting.ActiveProduction.ItemName == entityTemplateId;
		string nextKey = pvpCrafting.FinishCrafting(warCollegeData.PvpCrafting, entityTemplateId);

		// A temporary instance is built and initialized only to read its effective evolution level
		// for the stats event, then destroyed.
		GameObject entityProductionTemplate = ServiceLocator.EntityTemplates.createEntityByName(entityTemplateId, false);
		entityProductionTemplate.GetData().Initialize(entityProductionTemplate);
		int evoLevel = entityProductionTemplate.GetData().Stats.EffectiveEvolutionLevel;
		UnityEngine.Object.Destroy(entityProductionTemplate);

		ServiceLocator.AchievementManager.UpdateAchievementProgress(AchievementManager.CREATURES, 1, 0);
		ServiceLocator.Stats.Count("building", "craft_complete", warCollegeData.EntityTemplateId, nextKey, evoLevel.ToString(), "time");

		ClaimPvpCraftingTransaction transaction = new ClaimPvpCraftingTransaction(warCollegeData.EntityId, entityTemplateId, nextKey);
		transaction.queue();

		// Seconds between completion and now: completion at 1060 with server time 1063.5 gives
		// 3.5, which is passed on to ResetCurrentUnitStartTime for the next unit.
		double timeDelta = ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d - completeTime;
		RemoveFromProduction(warCollegeData, entityTemplateId, isActiveProduction, timeDelta);
	}

	public void RefundProduction(EntityPersistentData warCollegeData, string entityTemplateId)
	{
		PvpCraftingComponent pvpCrafting = ServiceLocator.EntityTemplates.getEntityTemplateByName(warCollegeData.EntityTemplateId, false).GetComponent<PvpCraftingComponent>();
		bool isActiveProduction = warCollegeData.PvpCrafting.ActiveProduction.ItemName == entityTemplateId;
		pvpCrafting.RemoveCraftingItem(warCollegeData.PvpCrafting, entityTemplateId);

		GameObject entity = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId, false);
		ShopComponent shopComponent = entity.GetComponent<ShopComponent>();
		// Only the upgrade materials in the purchase cost are granted back; other cost entries are
		// not refunded.
		Dictionary<string, int> cost = shopComponent.ShopRequirements.GetConsumeAmounts("Purchase", null);
		if (cost.ContainsKey("e_resource_upgradematerials"))
		{
			GameState.Player.GrantResource("e_resource_upgradematerials", cost["e_resource_upgradematerials"]);
			ServiceLocator.EventManager.Track("e_resource_upgradematerials", cost["e_resource_upgradematerials"], "RefundPVPCrafting");
		}

		RefundPvpCraftingTransaction transaction = new RefundPvpCraftingTransaction(warCollegeData.EntityId, entityTemplateId);
		transaction.queue();

		// Zero because a refund has no overrun time.
		RemoveFromProduction(warCollegeData, entityTemplateId, isActiveProduction, 0);

		RefreshUI(warCollegeData);
	}

	public void RemoveFromProduction(EntityPersistentData warCollegeData, string entityTemplateId, bool isActiveProduction, double timeDelta)
	{
		// Resets only when the removed item was active, no units of its type remain, and another
		// production is queued.
		if (isActiveProduction && warCollegeData.PvpCrafting.NumUnitsInProduction(entityTemplateId) <= 0 && warCollegeData.PvpCrafting.CurrentProductions != null && warCollegeData.PvpCrafting.CurrentProductions.Count > 0)
		{
			warCollegeData.PvpCrafting.ResetCurrentUnitStartTime(warCollegeData.PvpCrafting.CurrentProductions[0].ItemName, timeDelta);
		}
	}

	public void RefreshUI(EntityPersistentData warCollegeData)
	{
		// During PvP combat the UI is left untouched, but claimed units have already updated the
		// data.
		if (!ServiceLocator.PvpManager.IsCombatRunning)
		{
			ServiceLocator.UIManager.SyncPopup();

			MapScene scene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
			GameObject builtObj = scene != null ? scene.GetFixtureByPosition(warCollegeData.Fixture.XPos, warCollegeData.Fixture.YPos) : null;
			if (builtObj != null)
			{
				InteractionController interactionController = builtObj.GetComponent<InteractionController>();
				// Confirms that the fixture at that position is this war college before refreshing
				// its interactions.
				if (interactionController != null && interactionController.EntityId == warCollegeData.EntityId)
				{
					interactionController.RefreshChildInteractions();
				}
			}
		}
	}
}
