/*
 * Represents one stack of a resource in the inventory and decides whether it can be used on a hero
 * slot, based on the tags on its template.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InventoryItem
{
    public string Resource;
    public double Quantity;
    public Dictionary<string, object> PersistentData;

    public InventoryItem()
    {
    }

    /// <summary>
    /// Parses the entry through EntityPersistentData, then keeps only the template name as Resource
    /// and the stack quantity; the instance id is read but not stored on this object.
    /// </summary>
    public virtual void loadFromServerData(Dictionary<string, object> data)
    {
        EntityPersistentData item = new EntityPersistentData();
        item.EntityId = data["InstanceId"].ToString();
        item.EntityTemplateId = data["Name"].ToString();
        item.Load(data["PersistentData"] as Dictionary<string, object>);

        this.Resource = item.EntityTemplateId;
        this.Quantity = item.Resource.quantity;
    }

    /// <summary>
    /// Only items tagged "consumable" qualify. "heal" is checked before "revive", so an item with
    /// both tags is judged as a heal.
    /// </summary>
    public bool CanApply(Slot slot)
    {
        GameObject resourceTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.Resource, false);
        List<string> tags = resourceTemplate.GetComponent<JuiceboxGameObjectComponent>().Tags;
        if (tags.Contains("consumable"))
        {
            if (tags.Contains("heal"))
            {
                // A heal applies only to a slot that is alive and damaged; for example, 40 of 100
                // hp qualifies, while 0 or 100 does not.
                if (slot.CurrentHp > 0 && slot.CurrentHp != slot.MaxHp)
                {
                    return true;
                }
                return false;
            }
            else if (tags.Contains("revive"))
            {
                // A revive applies only when hp is zero or below.
                if (slot.CurrentHp <= 0)
                {
                    return true;
                }
                return false;
            }
        }
        return false;
    }
}
