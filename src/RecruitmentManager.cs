/*
 * Drives hero recruitment and hero processing at map buildings, reading each building's persistent
 * data from GameState.Map.Fixtures and the RecruitmentComponent or StatisticsComponent on its
 * entity template. A recruitment runs from StartRecruiting through a timer that can be rushed with
 * RushRecruit or finished with FinishRecruiting, then ClaimRecruit opens the popup that leads to
 * NameHero. Processed heroes are claimed with ClaimProcessedHero, routed through the MapScene
 * flows, and then kept with AcceptHero or sold with SellRecruit. Most actions change local state
 * and queue a server transaction. Player counters such as "RecruitFinished" link the methods,
 * because that counter also drives the free-rush budget.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RecruitmentManager
{
    public RecruitmentManager()
    {
    }

    public bool IsProcessingRushMode { get; set; }

    /// <summary>
    /// Start a new recruitment timer. Will reset the recruitment time.
    /// </summary>
    public void StartRecruiting(InteractionController controller, string[] heroes)
    {  
        // The building's own template, found by its EntityTemplateId, supplies the
        // RecruitmentComponent that writes the new recruitment onto the building data. This
        // happens before the transaction is queued, so local state changes without waiting for the
        // server.
        GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(GameState.Map.Fixtures[controller.EntityId].EntityTemplateId);
        template.GetComponent<RecruitmentComponent>().StartRecruiting(GameState.Map.Fixtures[controller.EntityId], heroes);

        GameState.Player.incrementCounter("RecruitStarted");

        // Only the first two names go into the transaction, so heroes must hold at least two
        // entries or this throws IndexOutOfRangeException. The component above receives the whole
        // array.
        StartRecruitingTransaction transaction = new StartRecruitingTransaction(controller.EntityId, heroes[0], heroes[1]);
        // Child interactions are refreshed only in the success callback, so that UI update waits
        // for the server to confirm the transaction.
        transaction.SuccessCallback = (BaseTransaction t)=> { controller.RefreshChildInteractions(); };
        transaction.queue();

		JB.Milestone("recruit_started");
		// The defense sync runs after the local state and the transaction are set up. SellRecruit
		// repeats this call when it resets a recruitment.
		ServiceLocator.PvpManager.SyncDefense(false);
    }

    /// <summary>
    // Claim a recruit after the timer has ended. This is just to setup the UI needed for naming the recruit.
    /// </summary>
    public void ClaimRecruit(InteractionController controller, string entityId)
    {
        // OnClaimRecruitOpen is called here, and the same component's OnClaimRecruitClose becomes
        // the popup's OnClose, so each open is paired with a close when the popup is dismissed.
        controller.GetComponent<RecruitmentInteraction>().OnClaimRecruitOpen();
		RecruitSuccessPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<RecruitSuccessPopup>("RecruitSuccessPopup", true, true);
		popup.OnClose = new OnCloseCallback(controller.GetComponent<RecruitmentInteraction>().OnClaimRecruitClose);
        popup.Setup(controller, entityId);
    }

    /// <summary>
    // When the user decides to pay to finish before the timer has ended, ths is actually called. This will
    // queue up the transaction to fix the server time and cleanup the data and finish the recruiting process.
    /// </summary>
    public void FinishRecruiting(string entityId)
    {
        // Only the transaction is queued here, and no local data is changed. RushRecruit, by
        // contrast, also updates the recruitment data locally.
        FinishRecruitingTransaction transaction = new FinishRecruitingTransaction(entityId);
        transaction.queue();
    }

    /// <summary>
    // Transaction to give the recruit a name. Gets called after ClaimRecruit is called from the RecruitSuccessPopup.
    /// </summary>
    public void NameHero(string buildingId, string entityId, string name)
    {
        // The name is sent only through the transaction. This method does not write it into local
        // hero data.
        NameHeroTransaction transaction = new NameHeroTransaction(buildingId, entityId, name);
        transaction.queue();
    }

    /// <summary>
    // Transaction to sell the hero and remove it from the map and your roster.
    /// </summary>
    public void SellRecruit(string buildingId, string entityId)
    {
        SellRecruitTransaction transaction = new SellRecruitTransaction(buildingId, entityId);
        transaction.queue();

        EntityPersistentData buildingData = GameState.Map.Fixtures[buildingId];
        EntityPersistentData heroData = buildingData.Processing != null ? buildingData.Processing.Residents[0] : buildingData.Recruitment.HeroResult;
        GameObject resultTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(heroData.EntityTemplateId);
        Dictionary<string, object> args = new Dictionary<string, object>();
        args["heroId"] = entityId;
        args["buildingId"] = buildingId;
        // The OnSell trigger fires on the sold hero's template, not the building's, and receives
        // both ids through the args dictionary.
        ServiceLocator.TriggerManager.HandleTrigger(resultTemplate, "OnSell", args);

        // The reset branch checks Recruitment first, while the hero lookup above checks Processing
        // first. Each branch counts a different finish counter and resets only its own data block.
        if(buildingData.Recruitment != null)
        {
            // Raising "RecruitFinished" also reduces the free rushes reported by
            // GetRecruitFreeRushes and allowed by RushRecruit.
            GameState.Player.incrementCounter("RecruitFinished");

            buildingData.Recruitment.Init();
            ServiceLocator.PvpManager.SyncDefense(false);
        }
        else
        {
            GameState.Player.incrementCounter("ProcessingFinished");

            buildingData.Processing.Init();
        }
    }

    /// <summary>
    // Claim the new hero. This will activate the naming popup
    /// </summary>
    public void ClaimProcessedHero(InteractionController controller, string entityId, bool skipTween = false)
    {
        JB.Milestone("oathstone_claimed");

        // we open this - the controller will open the popup that follows
        controller.GetComponent<ProcessingInteraction>().OnClaimRecruitOpen();

        // HouseOfXPopup opens immediately, while the success popup is queued behind it. The queued
        // popup's close handler calls OnClaimRecruitClose, which matches the OnClaimRecruitOpen
        // call above.
        ServiceLocator.UIManager.OpenPopupImmediate<HouseOfXPopup>("HouseOfXPopup", true, true).Setup(entityId);

        RecruitSuccessPopup popup = ServiceLocator.UIManager.QueuePopup<RecruitSuccessPopup>("ProcessingPopup", true, true);
        popup.OnClose = new OnCloseCallback(controller.GetComponent<ProcessingInteraction>().OnClaimRecruitClose);
        popup.Setup(controller, entityId);
    }

    public bool StartHeroProcessingFlow(string buildingId, string entityId)
    {
        // The `as` cast returns null when the active scene is not a MapScene, and the next line
        // then throws NullReferenceException.
        MapScene scene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
        return scene.StartHeroProcessingFlow(buildingId, entityId);
    }

    public bool StartHeroPlacementFlow(string buildingId)
    {
        EntityPersistentData buildingData = GameState.Map.Fixtures[buildingId];
        // The building must have Processing data with at least one resident, and only the first
        // resident is placed.
        EntityPersistentData heroData = buildingData.Processing.Residents[0];

        MapScene scene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
        return scene.StartHeroPlacementFlow(buildingId, heroData);
    }

    public bool HasHero(string buildingId)
    {
        EntityPersistentData buildingData = GameState.Map.Fixtures[buildingId];
        // A building with only recruitment data returns false. A processing building returns true
        // only when its resident list exists, is non-empty and has a non-null first entry.
        if (buildingData.Processing != null)
        {
            return buildingData.Processing.Residents != null && 
                buildingData.Processing.Residents.Count > 0 && 
                buildingData.Processing.Residents[0] != null;
        }

        return false;
    }

    public bool IsRecruiting(string buildingId)
    {
        EntityPersistentData entityData = GameState.Map.Fixtures[buildingId];
        if (entityData != null)
        {
            RecruitmentData recruitmentData = entityData.Recruitment;
            if (recruitmentData != null)
            {
                // A start time of 0 or less counts as not started, even when a recruit is set.
                if (recruitmentData.HasRecruit() && recruitmentData.RecruitmentStartTime > 0)
                {
                    GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityData.EntityTemplateId);
                    if (entityTemplate != null)
                    {
                        RecruitmentComponent recruitmentComponent = entityTemplate.GetComponent<RecruitmentComponent>();
                        double endTime = recruitmentComponent.GetEndTime(entityData);
                        // Server time is divided by 1000 and compared with the component's end
                        // time in the same unit. For example, 1,500,000 ms gives 1500, which is
                        // before an end time of 1600, so the method returns true.
                        double currentTime = ServiceLocator.time.projectedServerTimeInMilliseconds / 1000;
                        return currentTime < endTime;
                    }
                }
            }
        }

        return false;
    }

    public double GetRecruitRemainingTime(string buildingId)
    {
        EntityPersistentData entityData = GameState.Map.Fixtures[buildingId];
        if (entityData != null)
        {
            // The result is -1 when the building or its template is missing. No null check is made
            // on the component.
            GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityData.EntityTemplateId);
            if (entityTemplate != null)
            {
                RecruitmentComponent recruitmentComponent = entityTemplate.GetComponent<RecruitmentComponent>();
                return recruitmentComponent.GetTimeRemaining(entityData);
            }
        }

        return -1;
    }

    public double GetRecruitDuration(string buildingId)
    {
        EntityPersistentData entityData = GameState.Map.Fixtures[buildingId];
        if (entityData != null)
        {
            RecruitmentData recruitmentData = entityData.Recruitment;
            if (recruitmentData != null)
            {
                // The duration comes from the resulting hero's template, through its
                // StatisticsComponent.RecruitmentTime, not from the building. HeroResult must
                // therefore be set.
                GameObject recruitResult = ServiceLocator.EntityTemplates.getEntityTemplateByName(recruitmentData.HeroResult.EntityTemplateId);
                if (recruitResult != null)
                {
                    StatisticsComponent statsComponent = recruitResult.GetComponent<StatisticsComponent>();
                    return statsComponent.RecruitmentTime;
                }
            }
        }

        return -1;
    }

    public double GetRecruitStartTime(string buildingId)
    {
        EntityPersistentData entityData = GameState.Map.Fixtures[buildingId];
        if (entityData != null)
        {
            RecruitmentData recruitmentData = entityData.Recruitment;
            if (recruitmentData != null)
            {
                // This is the raw stored start time, which IsRecruiting treats as unset when it is
                // 0 or less. The value -1 means the building has no recruitment data.
                return recruitmentData.RecruitmentStartTime;
            }
        }
            
        return -1;
    }

    public int GetRecruitFreeRushes()
    {
        // The free-rush count is the tuned allowance minus the finished-recruit counter, and it is
        // not clamped. An allowance of 3 with 5 finishes returns -2.
        return MasterTuningComponent.Instance.FreeHeroRushes - (int)GameState.Player.GetCounterValue("RecruitFinished");
    }

    public int GetRecruitRushCost(string buildingId, bool preventFree = false)
    {
        // The fallback of 9999 is returned whenever the Rush requirement has no
        // "e_resource_premium" amount.
        int gemCost = 9999;
        EntityPersistentData entityData = GameState.Map.Fixtures[buildingId];
        GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityData.EntityTemplateId);
        RecruitmentComponent recruitmentComponent = entityTemplate.GetComponent<RecruitmentComponent>();
        Dictionary<string, object> requirementArgs = new Dictionary<string, object>();
        requirementArgs["timeRemaining"] = recruitmentComponent.GetTimeRemaining(entityData);
        // preventFree is passed to the requirement collection as an argument. Any effect it has on
        // the amount is decided there.
        requirementArgs["preventFree"] = preventFree;
        Dictionary<string, int> consumeAmounts = recruitmentComponent.RecruitRequirements.GetConsumeAmounts("Rush", requirementArgs);
        if(consumeAmounts.ContainsKey("e_resource_premium"))
        {
            gemCost = consumeAmounts["e_resource_premium"];
        }
        return gemCost;
    }

    public RequirementCollection GetRecruitRequirements(string buildingId)
    {
        EntityPersistentData entityData = GameState.Map.Fixtures[buildingId];
        GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityData.EntityTemplateId);
        if(entityTemplate != null)
        {
            RecruitmentComponent recruitmentComponent = entityTemplate.GetComponent<RecruitmentComponent>();
            if(recruitmentComponent != null)
            {
                // The method returns null when either the template or its RecruitmentComponent is
                // missing.
                return recruitmentComponent.RecruitRequirements;
            }
        }

        return null;
    }

    public List<string> GetRecruitHeroes(string buildingId)
    {
        List<string> heroes = new List<string>();
        EntityPersistentData entityData = GameState.Map.Fixtures[buildingId];
        if (entityData != null)
        {
            RecruitmentData recruitmentData = entityData.Recruitment;
            if (recruitmentData != null)
            {
                // The list holds Hero0 and Hero1, in the same order StartRecruiting sends
                // heroes[0] and heroes[1]. It is empty when the building has no recruitment data.
                heroes.Add(recruitmentData.Hero0);
                heroes.Add(recruitmentData.Hero1);
            }
        }

        return heroes;
    }

    /// <summary>
    // Accept a hero, this will complete the recruitment process and store the hero on the player.
    /// </summary>
    public void AcceptHero(string buildingId)
    {
        EntityPersistentData buildingData = GameState.Map.Fixtures[buildingId];
        // The first processing resident's own id is used as residentId, so both ids in the
        // two-argument overload refer to the same hero.
        EntityPersistentData heroData = buildingData.Processing.Residents[0];
        AcceptHero(buildingId, heroData.EntityId);
    }

    /// <summary>
    // Accept a hero, this will complete the recruitment process and store the hero on the player.
    /// </summary>
    public void AcceptHero(string buildingId, string residentId)
    {
        // Defensive power is sampled before and after the hero is stored, so that only the gain is
        // tracked at the end.
        int beforeDefensivePower = GameState.Player.GetDefensivePower();

        EntityPersistentData buildingData = GameState.Map.Fixtures[buildingId];
        EntityPersistentData heroData = buildingData.Processing.Residents[0];
        GameObject resultTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(heroData.EntityTemplateId);
        // The resident is read and stored in the player's Heroes before Processing.Init() is
        // called on the building's data.
        GameState.Player.Heroes[heroData.EntityId] = heroData;
        buildingData.Processing.Init();

        // The placement flyup text is skipped only for the FIRST_DARK_MAGE template.
        if (heroData.EntityTemplateId != GameConstants.FIRST_DARK_MAGE)
            ServiceLocator.UIManager.ShowFlyupText(JB.LocWithParams("e_flyup_heroplaced_message", Hash.Create("className", JB.Loc(heroData.EntityTemplateId, "Classes"))), FlyupTextBehavior.DEFAULT);

        ServiceLocator.UIManager.TownHUD.SyncHUD();
        ServiceLocator.UIHookManager.TryEndOnHeroPlace();

        // The timestamp is looked up by residentId, not by heroData.EntityId. The two match when
        // this is called from the one-argument overload. The time is stored in seconds, projected
        // server milliseconds divided by 1000.
        GameState.Player.Heroes[residentId].Stats.StorageTimestamp = ServiceLocator.time.projectedServerTimeInMilliseconds / 1000;

        ServiceLocator.AchievementManager.UpdateAchievementProgress(AchievementManager.HEROES, 1);
        GameState.Player.incrementCounter("ProcessingFinished");
        GameState.Player.incrementCounter("StoredHero");

        AcceptHeroTransaction transaction = new AcceptHeroTransaction(buildingId, residentId);
        transaction.queue();

        int afterDefensivePower = GameState.Player.GetDefensivePower();
        int defensivePowerIncrease = afterDefensivePower - beforeDefensivePower;
        // Only positive changes are tracked. Going from 120 to 150 tracks 30, and an unchanged
        // value tracks nothing.
        if (defensivePowerIncrease > 0)
        {
            ServiceLocator.EventManager.Track("e_resource_power", defensivePowerIncrease, string.Empty);
        }
    }

    /// <summary>
    // Use gems to recruit time.
    /// </summary>
    public bool RushRecruit(string entityId)
    {

        EntityPersistentData entityData = GameState.Map.Fixtures[entityId];
        GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityData.EntityTemplateId);
        RecruitmentComponent recruitmentComponent = entityTemplate.GetComponent<RecruitmentComponent>();
        Dictionary<string, object> requirementArgs = new Dictionary<string, object>();
        // The remaining time is passed to the Rush requirement, which computes the consume amounts
        // and the check from it.
        requirementArgs["timeRemaining"] = recruitmentComponent.GetTimeRemaining(entityData);
        Dictionary<string, int> consumeAmounts = recruitmentComponent.RecruitRequirements.GetConsumeAmounts("Rush", requirementArgs);
        // A rush is allowed while the finished counter is below the free allowance, or when the
        // Rush requirement check succeeds. With an allowance of 2 and a counter of 1, the rush is
        // free and no requirement is processed.
        if (GameState.Player.GetCounterValue("RecruitFinished") < MasterTuningComponent.Instance.FreeHeroRushes ||
            recruitmentComponent.RecruitRequirements.Check("Rush", null, requirementArgs).Success)
        {
            // Payment is taken only when the free allowance is used up. If the cost has no premium
            // amount, an error is logged but the rush still goes ahead below.
            if (GameState.Player.GetCounterValue("RecruitFinished") >= MasterTuningComponent.Instance.FreeHeroRushes)
            {
                if (consumeAmounts.ContainsKey("e_resource_premium"))
                {
                    recruitmentComponent.RecruitRequirements.Process("Rush", null, requirementArgs);
                    ServiceLocator.Stats.Purchase("e_resource_time_seconds", "e_resource_premium", consumeAmounts["e_resource_premium"], (int)requirementArgs["timeRemaining"], "portal", "rush", entityData.Recruitment.HeroResult.EntityTemplateId);
                }
                else 
                {
                    GameLog.error("Portal rushed for a non gem value");
                }
            }

            // The transaction is queued and the local recruitment is rushed in every allowed case,
            // paid or free. A free rush does not change the finished counter here.
            RushRecruitTransaction transaction = new RushRecruitTransaction(entityId);
            transaction.queue();

            entityData.Recruitment.RushRecruitment();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sets up the entity data so displaying the hero stats in the promotion popup will be accurate.
    /// Subtracts all the current equipment level bonuses and adds the new equipment level bonuses to the hero being displayed.
    /// </summary>
    /// <param name="promotionLevel">The new promotion level.</param>
    /// <param name="heroData">The hero entity data.</param>
    public EntityPersistentData SetupPromotionData(int promotionLevel, EntityPersistentData heroData)
    {
        // Zero out all the current bonuses.
        heroData.Stats.EquipmentLevel = 0;
        heroData.Stats.StrengthBonus = 0;
        heroData.Stats.IntellectBonus = 0;
        heroData.Stats.AgilityBonus = 0;
        heroData.Stats.ArmorBonus = 0;
        heroData.Stats.ArmorPenetrationBonus = 0;
        heroData.Stats.CriticalStrikeBonus = 0;
        heroData.Stats.DodgeBonus = 0;
        heroData.Stats.HealingPowerBonus = 0;
        heroData.Stats.HitPointsBonus = 0;
        heroData.Stats.LifeStealBonus = 0;
        heroData.Stats.MagicPowerBonus = 0;
        heroData.Stats.MagicResistanceBonus = 0;
        heroData.Stats.PhysicalAttackBonus = 0;
        heroData.Stats.SpellPenetrationBonus = 0;

        GameObject heroResult = ServiceLocator.EntityTemplates.getEntityTemplateByName(heroData.EntityTemplateId);
        // Promotion level N reads EquipmentLevels entries 1 through N, never entry 0, so the list
        // must hold at least N + 1 entries. For N = 2, entries 1 and 2 are applied. If
        // EquipmentLevels is null, every bonus stays at zero.
        for (int i = 0; i < promotionLevel; i++)
        {
            if (heroResult.GetStats().EquipmentLevels != null)
            {
                EquipmentData equipmentData = heroResult.GetStats().EquipmentLevels[i + 1];
                // A level with an empty collection does not raise EquipmentLevel and adds no
                // bonuses.
                if (equipmentData.EquipmentCollection != string.Empty)
                {
                    heroData.Stats.EquipmentLevel++;

                    CollectionComponent collectionComponent = ServiceLocator.EntityTemplates.getEntityTemplateByName(equipmentData.EquipmentCollection).GetComponent<CollectionComponent>();
                    // Every item in the level's collection adds its stats to the bonuses, so the
                    // total is summed over all items of all applied levels.
                    foreach (var itemId in collectionComponent.Equipment)
                    {
                        GameObject equipmentEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(itemId);
                        ItemComponent itemComponent = equipmentEntityTemplate.GetComponent<ItemComponent>();
                        heroData.Stats.StrengthBonus += itemComponent.Strength;
                        heroData.Stats.IntellectBonus += itemComponent.Intellect;
                        heroData.Stats.AgilityBonus += itemComponent.Agility;
                        heroData.Stats.ArmorBonus += itemComponent.Armor;
                        heroData.Stats.ArmorPenetrationBonus += itemComponent.ArmorPenetration;
                        heroData.Stats.CriticalStrikeBonus += itemComponent.CriticalStrike;
                        heroData.Stats.DodgeBonus += itemComponent.Dodge;
                        heroData.Stats.HealingPowerBonus += itemComponent.HealingPower;
                        heroData.Stats.HitPointsBonus += itemComponent.MaxHitPoints;
                        heroData.Stats.LifeStealBonus += itemComponent.LifeSteal;
                        heroData.Stats.MagicPowerBonus += itemComponent.MagicPower;
                        heroData.Stats.MagicResistanceBonus += itemComponent.MagicResistance;
                        heroData.Stats.PhysicalAttackBonus += itemComponent.PhysicalAttack;
                        heroData.Stats.SpellPenetrationBonus += itemComponent.SpellPenetration;
                    }
                        
                    string trait = equipmentData.TraitUnlock;
                    if (!String.IsNullOrEmpty(trait))
                    {
                        // A trait is set from the template only when it is absent or at 1 or less.
                        // Any higher existing value is kept.
                        if (!heroData.Stats.Traits.ContainsKey(trait) ||
                            heroData.Stats.Traits[trait] <= 1)
                        {
                            heroData.Stats.Traits[trait] = heroResult.GetStats().GetEquipmentLevelForTrait(trait);
                        }
                    }
                }
            }
        }

        // The same heroData object that was passed in is changed and returned.
        return heroData;
    }
}
