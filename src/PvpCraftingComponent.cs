/*
 * Runs a crafting table's production queue and its output storage, keeping all state in the
 * PvpCraftingData passed to each call. StartCrafting queues an item, RemoveCraftingItem and
 * FinishCrafting take one unit off its entry, and the rush methods turn whole entries into stored
 * units at once. Capacity checks compare StorageSlots with the data's slot totals.
 */
using UnityEngine;
using System.Collections.Generic;

public class PvpCraftingComponent : BaseComponent {

	public List<string> Shop;	//List of entity templates the player can order from the crafting table
	public int StorageSlots;

	public PvpCraftingComponent() {}

	/// <summary>
	/// Shop is filled only when the data has a Shop list; otherwise it stays unassigned.
	/// </summary>
	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData) {
		base.InitializeComponent(entityName, componentData);

		if (componentData.ContainsKey("Shop")) {
			Shop = new List<string>();
			List<object> shopData = componentData["Shop"] as List<object>;
			foreach (object entity in shopData) {
				Shop.Add(entity.ToString());
			}
		}
	}
	
	/// <summary>
	/// Time is the projected server time in seconds. If etId is already queued, its entry counts
	/// one more unit. Otherwise a new entry with a count of 1 is appended, so the queue keeps the
	/// order in which item types were first ordered.
	/// </summary>
	public double StartCrafting(PvpCraftingData data, string etId) {
		double currentTime = ServiceLocator.time.projectedServerTimeInMilliseconds/1000d;
		
		bool isNewItem = false;
		
		for (int i = 0; i < data.CurrentProductions.Count; i++) {
			if (data.CurrentProductions[i].ItemName == etId) {
				data.CurrentProductions[i].NumCrafting++;
				isNewItem = true;
				break;
			}
		}
		
		if (!isNewItem) {

			//Create temp data to store in the Data component
			var newControllerData = new CraftingProgressData();
			newControllerData.ItemName = etId;
			newControllerData.NumCrafting = 1;
			newControllerData.SortTime = currentTime;
			newControllerData.CraftStartTime = currentTime;
			data.CurrentProductions.Add(newControllerData);
		}

		return currentTime;
	}
	
	/// <summary>
	/// Takes one unit off the first entry for etId. With 3 queued, the count drops to 2 and the
	/// start time resets to now, so the next unit is timed from scratch. With 1 queued, the entry
	/// is removed. An empty queue or an unknown etId changes nothing.
	/// </summary>
	public void RemoveCraftingItem(PvpCraftingData data, string etId) {
		if (data.CurrentProductions.Count == 0) {
			return;
		}
		
		for (int i = 0; i < data.CurrentProductions.Count; i++) {
			if (data.CurrentProductions[i].ItemName == etId) {
				if (data.CurrentProductions[i].NumCrafting > 1) {
					data.CurrentProductions[i].NumCrafting--;
					data.CurrentProductions[i].CraftStartTime = ServiceLocator.time.projectedServerTimeInMilliseconds/1000d;
				} else {
					data.CurrentProductions.RemoveAt (i);
				}
				
				break;
			}
		}
	}
	
	public string FinishCrafting(PvpCraftingData data, string etId) {
		RemoveCraftingItem(data, etId);
		
		var idList = data.AddUnit(etId, 1);
		
		return idList[0];
	}

	/// <summary>
	/// Drains the queue from its head and stores every unit of each entry. A temporary entity is
	/// made only to read its evolution level for the stat event, then destroyed. The achievement
	/// count is the number of entries, not units.
	/// </summary>
	public List<string> RushAllCrafting(PvpCraftingData data, int CostToRush) {
		List<string> productions = new List<string>();
		int numItemsProcessed = 0;
		while (data.CurrentProductions.Count > 0) {
			string etId = data.CurrentProductions[0].ItemName;
			GameObject unitTemplate = ServiceLocator.EntityTemplates.createEntityByName(etId);
			unitTemplate.GetData().Initialize(unitTemplate);
			int level = unitTemplate.GetData().Stats.EffectiveEvolutionLevel;
			GameObject.Destroy(unitTemplate);
			if (CostToRush>0) {
				ServiceLocator.Stats.Count("building", "craft_complete", GetEntityTemplateId(), etId, level.ToString(), "rush");
				ServiceLocator.SoundManager.Rush();
			} else {
				ServiceLocator.Stats.Count("building", "craft_complete", GetEntityTemplateId(), etId, level.ToString(), "free_rush");
				ServiceLocator.SoundManager.Rush();
			}

			productions.AddRange(data.AddUnit(data.CurrentProductions[0].ItemName, data.CurrentProductions[0].NumCrafting));
			data.CurrentProductions.RemoveAt (0);
			numItemsProcessed++;
		}
		ServiceLocator.AchievementManager.UpdateAchievementProgress(AchievementManager.CREATURES, numItemsProcessed);
		ServiceLocator.LocalNotifManager.ScheduleAllNotifs();
		return productions;
	}

	/// <summary>
	/// Stores all units of the first entry for etId and removes that entry.
	/// </summary>
	public List<string> RushCraftingItem(PvpCraftingData data, string etId) {
		List<string> productions = new List<string>();
		for (int i = 0; i < data.CurrentProductions.Count; i++) {
			if (data.CurrentProductions[i].ItemName == etId) {
				productions.AddRange(data.AddUnit(data.CurrentProductions[i].ItemName, data.CurrentProductions[i].NumCrafting));
				data.CurrentProductions.RemoveAt (i);
				break;
			}
		}
		ServiceLocator.AchievementManager.UpdateAchievementProgress(AchievementManager.CREATURES, 1);
		ServiceLocator.LocalNotifManager.ScheduleAllNotifs();
		return productions;
	}

	//Calculate total space left
	public int GetSpaceLeft(PvpCraftingData data) {
		// With 10 slots, 4 used by stored units and 3 by queued ones, 3 remain. The result goes
		// negative if those totals exceed StorageSlots.
		return StorageSlots - data.NumSlotsStored - data.NumSlotsInProduction;
	}

	/// <summary>
	/// Counts only stored units and ignores queued ones.
	/// </summary>
	public int GetQueueSpaceLeft(PvpCraftingData data) {
		return StorageSlots - data.NumSlotsStored;
	}

	public bool GetIsFull(PvpCraftingData data) {
		return data.NumSlotsStored >= StorageSlots;
	}
}
