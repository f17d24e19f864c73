/*
 * Describes one narrative entry built from template component data, with a localised display text.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class NarrativeItem
{

    public string NarrativeItemName;
    public string CollectionName;
    public string Icon;
    public double Order;
    public string NarratorSide;

    /// <summary>
    /// "CollectionName", "Icon" and "Order" are required and throw if absent. NarratorSide falls
    /// back to "left" unless the value is exactly "left" or "right".
    /// </summary>
    public void Setup(string entityName, Dictionary<string, object> componentData)
    {
        CollectionName = componentData["CollectionName"].ToString();
        NarrativeItemName = entityName;

        Icon = componentData["Icon"].ToString();
        Order = Convert.ToDouble(componentData["Order"]);

        if (componentData.ContainsKey("NarratorSide"))
        {
            if (componentData["NarratorSide"].ToString() == "left" || componentData["NarratorSide"].ToString() == "right")
            {
                NarratorSide = componentData["NarratorSide"].ToString();
            }
            else
            {
                NarratorSide = "left";
            }
        }
        else
        {
            NarratorSide = "left";
        }
    }

    public string GetFreindlyText()
    {
        string n = NarrativeItemName;

        // Looks the item name up in the "Narrative" language category.
        return Language.Get(n, "Narrative");
    }
}
