/*
 * Groups procedural inventory items first by resource and then by entity id, parsing each server
 * entry into a ProceduralInventoryItem.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ProceduralInventory 
{
    // Will be accessed as ProceduralInventory.Values[resource][entityId]
	public Dictionary<string, Dictionary<string,ProceduralInventoryItem>> Values;
	
	public ProceduralInventory()
	{
		Values = new Dictionary<string, Dictionary<string,ProceduralInventoryItem>>();
	}

	/// <summary>
	/// Existing entries are not cleared, so repeated loads merge into Values, and an item with the
	/// same resource and entity id replaces the earlier one.
	/// </summary>
	public void loadFromServerData(List<object> data)
	{
		GameLog.info("Loading inventory from server data");

		if(data != null)
		{
			GameLog.info("Inventory data length: "+ data.Count);
			
			for(int index = 0; index < data.Count; index++)
			{
				Dictionary<string, object> dict = data[index] as Dictionary<string, object>;
                ProceduralInventoryItem item = new ProceduralInventoryItem();
                item.loadFromServerData(dict);

				// The inner dictionary for a resource is created on first use, so every resource
				// key seen always maps to a non-null dictionary.
				if(!Values.ContainsKey(item.Resource))
				{
					Values[item.Resource] = new Dictionary<string,ProceduralInventoryItem>();
				}
                Values[item.Resource][item.EntityID] = item;
			}
		}
	}
}
