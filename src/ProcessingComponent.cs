/*
 * Houses heroes while they are being processed. HasRoom and CanStore gate entry by resident count
 * against Capacity and by upgrade state. StoreHero records the hero in the building's
 * ProcessingData; unless the call is local, it also bumps counters and queues a server
 * transaction. When a source building is given, it reports the recruit to quest hooks and flags
 * recruits involving the "e_hero_story_sanslock" template.
 */
using UnityEngine;

using System.Collections.Generic;


public class ProcessingComponent:BaseComponent
{
    public double Capacity;
    public RequirementCollection ProcessingRequirements;

    public override void InitializeComponent(string entityName, Dictionary <string, object> componentData)
    {
        ProcessingRequirements = new RequirementCollection();

        if (componentData.ContainsKey("ProcessingRequirements"))
        {
            ProcessingRequirements.Initialize(componentData["ProcessingRequirements"] as Dictionary<string, object>);
        }

        base.InitializeComponent(entityName, componentData);
    }

    public bool HasRoom(EntityPersistentData persistData)
    {
        // Capacity is a double, so with 3 residents and a Capacity of 3.0 the building counts as
        // full.
        return (persistData.Processing.Residents.Count < Capacity);
    }

    public bool CanStore(EntityPersistentData persistData, GameObject potentialResident)
    {
        if (!HasRoom(persistData))
        {
            return false;
        }

        // A building in the middle of an upgrade refuses new residents even when it has room.
        if (persistData.Upgrade != null && persistData.Upgrade.IsUpgrading())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Passing local true updates only local state and skips both the counters and the transaction.
    /// </summary>
    public void StoreHero(EntityPersistentData persistData, string sourceBuilding, EntityPersistentData resident, bool local = false)
    {
        persistData.Processing.StartProcessing(resident);

        if (!local)
        {
            GameState.Player.incrementCounter("RecruitFinished");
            GameState.Player.incrementCounter("ProcessStarted");

            StartProcessingHeroTransaction transaction = new StartProcessingHeroTransaction(persistData.EntityId, sourceBuilding, resident.EntityId);
            transaction.queue();
        }

        if (sourceBuilding != string.Empty)
        {
            // Looks up the resident's template to pass its StatisticsComponent class to the
            // RecruitHeroRequirement hook.
            GameObject building = ServiceLocator.EntityTemplates.getEntityTemplateByName(resident.EntityTemplateId);
            ServiceLocator.QuestManager.HandleRequirementHook("RecruitHeroRequirement", building.GetComponent<StatisticsComponent>().Class, 1);

            // Checks both heroes recorded in the source fixture's recruitment; if either uses the
            // sanslock template, the counter is set to 1.
            var potionBuilding = GameState.Map.Fixtures[sourceBuilding];
            var hero0 = GameState.Player.Heroes[potionBuilding.Recruitment.Hero0];
            var hero1 = GameState.Player.Heroes[potionBuilding.Recruitment.Hero1];

            var sanslockTemplate = "e_hero_story_sanslock";

            if(hero0.EntityTemplateId == sanslockTemplate || hero1.EntityTemplateId == sanslockTemplate)
            {
                GameState.Player.SetCounterValue("recruit_with_sanslock", 1);
            }

        }
    }

    /// <summary>
    /// Compares template ids, not instance ids; a null resident list returns false.
    /// </summary>
    public bool HasHeroType(EntityPersistentData persistData, string heroEntityTemplateId)
    {
        if (persistData.Processing.Residents != null)
        {
            foreach (EntityPersistentData resident in persistData.Processing.Residents)
            {
                if (resident.EntityTemplateId == heroEntityTemplateId)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
