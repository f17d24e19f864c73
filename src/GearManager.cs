/*
 * Crafts and equips items. Each operation first checks the item template's requirement set
 * ("Recipe" or "Equip"), then processes it, changes local player state, reports the change to
 * EventManager.Track and queues a server transaction. Local state is updated before the
 * transaction is queued.
 */
using UnityEngine;
using System.Collections.Generic;

public class GearManager
{
    public GearManager()
    { }

    /// <summary>
    /// Only checks the Recipe requirements and processes nothing, so it is a preview of CraftGear's
    /// first step.
    /// </summary>
    public bool CanCraftGear(string proposedEtID)
    {
        GameObject ete = ServiceLocator.EntityTemplates.getEntityTemplateByName(proposedEtID);
        ItemComponent gearData = ete.GetComponent<ItemComponent>();

        RequirementCheckResult resultRecipe = gearData.Requirements.Check("Recipe");
        if (resultRecipe.Success == false)
        {
            return false;
        }

        return true;
    }

    public bool CraftGear(string proposedEtID)
    {
        GameObject ete = ServiceLocator.EntityTemplates.getEntityTemplateByName(proposedEtID);
        ItemComponent gearData = ete.GetComponent<ItemComponent>();

        if (gearData.Requirements.Check("Recipe").Success == false)
        {
            GameLog.warn("Tried to craft and failed");
            return false;
        }

        // Processes the requirements only after a successful check, then grants exactly one item
        // and reports +1 with source "CraftGear".
        gearData.Requirements.Process("Recipe");
        GameState.Player.GrantResource(proposedEtID, 1.0);
        ServiceLocator.EventManager.Track(proposedEtID, 1, "CraftGear");

        CraftResourceTransaction transaction = new CraftResourceTransaction(proposedEtID);
        transaction.queue();

        return true;
    }

    /// <summary>
    /// Passes the hero id to the Equip check. Defensive power is measured before and after
    /// equipping so that only a gain is reported to "e_resource_power": 120 to 135 tracks +15, and
    /// a drop tracks nothing.
    /// </summary>
    public void EquipGear(string heroId, string gearId, int slot)
    {
        GameObject ete = ServiceLocator.EntityTemplates.getEntityTemplateByName(gearId);
        ItemComponent gearData = ete.GetComponent<ItemComponent>();

        Dictionary<string, object> processParams = new Dictionary<string, object>();
        processParams["HeroID"] = heroId;

        if (gearData.Requirements.Check("Equip", null, processParams).Success == false)
        {
            GameLog.warn("Tried to equip gear and failed");
            return;
        }

        int OriginalDefensive = GameState.Player.GetDefensivePower();
        gearData.Requirements.Process("Equip");

        var hero = GameState.Player.Heroes[heroId];
        hero.Stats.CurrentEquipment[slot] = gearId;
        // Removes the item from inventory; the -1 reaches Track, where it can match Decrement or
        // Delta actions.
        GameState.Player.GrantResource(gearId, -1.0);
        ServiceLocator.EventManager.Track(gearId, -1, "EquipGear");

        int NewDefensive = GameState.Player.GetDefensivePower();
        if(NewDefensive - OriginalDefensive > 0)
        {
            ServiceLocator.EventManager.Track("e_resource_power", NewDefensive - OriginalDefensive, "EquipGear");
        }

        // Sets the counter to 1 only on the first equip.
        if( GameState.Player.GetCounterValue("equipped_gear") == 0 )
        {
            GameState.Player.SetCounterValue("equipped_gear", 1);
        }
        ServiceLocator.AchievementManager.UpdateAchievementProgress(AchievementManager.EQUIP_GEAR, 1, 0);

        GearEquipTransaction transaction = new GearEquipTransaction(gearId, heroId, slot);
        transaction.queue();
    }
}
