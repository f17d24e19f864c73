/*
 * Holds the player's inventory keyed by resource name, filled from a server list by letting each
 * InventoryItem parse its own entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class Inventory
{
    public Dictionary<string, InventoryItem> Values;

    public Inventory()
    {
        this.Values = new Dictionary<string, InventoryItem>();        
    }

    public void loadFromServerData(List<object> data)
    {
        // A null list leaves Values unchanged; existing entries are never cleared here.
        if (data != null)
        {
            for (int i = 0; i < data.Count; i++)
            {
                var itemData = data[i] as Dictionary<string, object>;

                InventoryItem inventoryItem = new InventoryItem();
                inventoryItem.loadFromServerData(itemData);

                // Entries that share a resource name overwrite each other, so the last one in the
                // list wins.
                this.Values[inventoryItem.Resource] = inventoryItem;
            }
        }
    }
}
