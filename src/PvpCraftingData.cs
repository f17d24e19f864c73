/*
 * Holds a crafting table's saved state: an ordered production queue whose first entry is the one
 * being worked on, and a map of finished units keyed by entity id. Loading rebuilds both from
 * parsed data, and the crafting component reads and changes them through the lookups below. The
 * slot totals look up each unit's template by name and read its ShopComponent.
 */
using UnityEngine;
using System.Collections.Generic;

//Data container for a single crafting production
public class CraftingProgressData {
	public string ItemName;
	public double SortTime;
	public double CraftStartTime;
	public int NumCrafting;
}

public class PvpCraftingData : BaseComponentPersistentData {

	public List<CraftingProgressData> CurrentProductions { get; protected set; }		//List of production objects
	public Dictionary<string, EntityPersistentData> StoredUnits;		//List of storage objects

	public PvpCraftingData() : base() {}

	/// <summary>
	/// Both collections are rebuilt from scratch, so a missing key leaves them empty rather than
	/// null. NumCrafting is unboxed with a direct cast, so the parsed value has to be a boxed int.
	/// The two times go through Convert instead.
	/// </summary>
	public override void LoadPersistentData(Dictionary<string, object> componentData, EntityPersistentData bag) {
		CurrentProductions = new List<CraftingProgressData>();
		
		if (componentData.ContainsKey("CurrentProductions")) {
			var JSONItems = componentData["CurrentProductions"] as List<object>;
			foreach (object item in JSONItems) {
				var newItem = new CraftingProgressData();
				var itemVals = item as Dictionary<string, object>;
				newItem.ItemName = itemVals["ItemName"].ToString();
				newItem.SortTime = System.Convert.ToDouble(itemVals["SortTime"]);
				newItem.CraftStartTime = System.Convert.ToDouble(itemVals["CraftStartTime"]);
				newItem.NumCrafting = (int) itemVals["NumCrafting"];
				CurrentProductions.Add(newItem);
			}

		}

		StoredUnits = new Dictionary<string, EntityPersistentData>();
		
		if (componentData.ContainsKey("StoredUnits") && componentData["StoredUnits"] != null) {
			Dictionary<string, object> jsonItems = componentData["StoredUnits"] as Dictionary<string, object>;
			
			// Null entries are skipped. Each stored unit takes its id from the map key and its
			// template from Name.
			foreach (KeyValuePair<string, object> pair in jsonItems) {
				if (pair.Value != null) {
					Dictionary<string, object> itemVals = pair.Value as Dictionary<string, object>;
					EntityPersistentData newItem = new EntityPersistentData();
					newItem.Load(itemVals["PersistentData"] as Dictionary<string, object>);
					newItem.EntityId = pair.Key;
					StoredUnits[pair.Key] = newItem;
					StoredUnits[pair.Key].EntityTemplateId = itemVals["Name"].ToString();
				}
			}
		}
		
		Data = bag;
	}
	
	// Called the first time the controller is created
	public void Init() {
		CurrentProductions = new List<CraftingProgressData>();
		StoredUnits = new Dictionary<string, EntityPersistentData>();
	}
	
	public void ConsumeStoredUnits() {
		StoredUnits = new Dictionary<string, EntityPersistentData>();
	}

	/// <summary>
	/// Creates numUnits entities from the etId template and stores each one's data under its entity
	/// id. It returns the new ids in creation order, or an empty list when numUnits is 0 or less.
	/// </summary>
	public List<string> AddUnit(string etId, int numUnits) {
		List<string> idList = new List<string>();
		for (int i = 0; i < numUnits; i++) {
			GameObject template = ServiceLocator.EntityTemplates.createEntityByName(etId);
			StoredUnits[template.GetEntityId()] = template.GetData();
			idList.Add(template.GetEntityId());
		}

		return idList;
	}
	
	public int NumUnitsStored(string etId) {
		
		int numStored = 0;
		
		foreach(KeyValuePair<string, EntityPersistentData> pair in StoredUnits) {
			if (pair.Value.EntityTemplateId == etId) {
				numStored++;
			}
		}
		
		return numStored;
	}
	
	/// <summary>
	/// Returns the count of the first matching entry, or 0 when etId is not queued.
	/// </summary>
	public int NumUnitsInProduction(string etId) {
		foreach(CraftingProgressData pair in CurrentProductions) {
			if (pair.ItemName == etId) {
				return pair.NumCrafting;
			}
		}
		
		return 0;
	}

	public double CurrentUnitStartTime(string etId) {
		foreach(CraftingProgressData pair in CurrentProductions) {
			if (pair.ItemName == etId) {
				return pair.CraftStartTime;
			}
		}
		
		return 0;
	}

	/// <summary>
	/// Only the queue head counts as being crafted, so an item further back gives false.
	/// </summary>
	public bool IsCrafting(string etId) {
		if (CurrentProductions.Count > 0 && CurrentProductions[0].ItemName == etId) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Sets the start to now minus timeDelta for every entry matching etId. With a timeDelta of 30,
	/// the unit reads as 30 seconds into its build.
	/// </summary>
	public void ResetCurrentUnitStartTime(string etId, double timeDelta) {
		foreach(CraftingProgressData pair in CurrentProductions) {
			if (pair.ItemName == etId) {
				pair.CraftStartTime = ServiceLocator.time.projectedServerTimeInMilliseconds/1000d - timeDelta;
			}
		}
	}

	public int TotalUnitsStored { get {return StoredUnits.Count;} }

	/// <summary>
	/// Sums RequiredSlots over stored units: two 2-slot units and one 1-slot unit give 5.
	/// </summary>
	public int NumSlotsStored {
		get {
			int numSlots = 0;
			
			foreach(EntityPersistentData pData in StoredUnits.Values) {
				var template = ServiceLocator.EntityTemplates.getEntityTemplateByName(pData.EntityTemplateId);
				var shop = template.GetComponent<ShopComponent>();
				numSlots += shop.RequiredSlots;
			}
			
			return numSlots;
		}
	}

	/// <summary>
	/// Each entry counts RequiredSlots times its unit count, so 3 queued 2-slot units take 6.
	/// </summary>
	public int NumSlotsInProduction {
		get {
			int numSlots = 0;
			
			for (int i = 0; i < CurrentProductions.Count; i++) {
				var template = ServiceLocator.EntityTemplates.getEntityTemplateByName(CurrentProductions[i].ItemName);
				var shop = template.GetComponent<ShopComponent>();
				numSlots += shop.RequiredSlots * CurrentProductions[i].NumCrafting;
			}
			
			return numSlots;
		}
	}

	/// <summary>
	/// Null when the queue is empty or has not been created yet.
	/// </summary>
	public CraftingProgressData ActiveProduction {
		get { return CurrentProductions != null && CurrentProductions.Count > 0 ? CurrentProductions[0] : null; }
	}
}
