/*
 * Loads an inventory item that always counts as one unit and takes its entity id from the nested
 * data dictionary's id field.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProceduralInventoryItem : InventoryItem
{
    public string EntityID;

    public void loadFromServerData(Dictionary<string, object> data)
    {
        // This writes into the caller's dictionary before the base loader reads it, so the
        // quantity the base sees is always 1.
        data["quantity"] = 1;
        base.loadFromServerData(data);
        PersistentData = data["data"] as Dictionary<string, object>;
        EntityID = PersistentData["id"] as string;
    }
}
