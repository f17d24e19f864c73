using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Tracks achievements that are not yet claimed and claims them as soon as a counter they depend on
/// shows them complete.
/// </summary>
public class AchievementManager
{
    /// <summary>
    /// Holds one entry per achievement, so a counter shared by several achievements appears more
    /// than once; only membership is ever tested.
    /// </summary>
    protected List<string> allRequirements; //Contains all the requirements from each achievement so that it is more efficient when player does something we need to keep track of and tests if its part of a requrement
    protected 	List<AchievementComponent> ActiveAchievements = new List<AchievementComponent>();
    
    public static string PVP_MATCH 			= "pvp_match";
    public static string STRONGHOLD_LEVEL 	= "stronghold_level";
    public static string MATS_COLLECTED 	= "materials_collected";
    public static string COINS_COLLECTED 	= "coins_collected";
    public static string HEROES 			= "heroes";
    public static string TROPHIES 			= "trophy";
    public static string TRAIN 				= "train_hero";
    public static string EQUIP_GEAR			= "equipped_gear";
	public static string CREATURES			= "raise_creatures";
    
    public AchievementManager()
    {
    }
    
    /// <summary>
    /// Must run before any progress update, since both progress methods read allRequirements and
    /// would throw on null otherwise.
    /// </summary>
    public void init()
    {
        allRequirements = new List<string>();
        
        //We need to find all achievements on the player and check off each requirement as met if the player has already reached the requirement in the past
        List<GameObject> allAchievements = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("achievement");
        
        List<AchievementComponent> tempActiveAchievements = new List<AchievementComponent>();
        
        foreach(GameObject achievement in allAchievements)
        {
            AchievementComponent achievementComp = achievement.GetComponent<AchievementComponent>();
            if(achievementComp == null)
            {
				GameLog.warn("NULL ACHIEVMENT COMPONENT");
                continue;
            }
            
            tempActiveAchievements.Add(achievementComp);	//Temporary build of the ActiveAchievements, we do this in case we come upon a completed achievement that we didnt detect from before since those return false for it being active which is false in our case
        }
        
        // Every achievement adds its counter here, claimed or not, so updates to a claimed
        // achievement's counter are still recorded and checked.
        foreach(AchievementComponent achievementComp in tempActiveAchievements)
        {
            allRequirements.Add(achievementComp.Task.CounterName);	
            
            string achievementID = achievementComp.gameObject.GetEntityTemplateId();
            bool isClaimed = GameState.Player.CheckClaimedAchievement(achievementID);
            // Claimed achievements stay out of the active list for the whole session; the check
            // methods below never see them.
            if(!isClaimed)
            {
                ActiveAchievements.Add(achievementComp);
            }
        }
    }
   
    /// <summary>
    /// Returns true if any active achievement is complete but not yet claimed.
    /// </summary>
    public bool HasUnclaimedAchievements()
    {
        foreach(AchievementComponent achievementComp in ActiveAchievements)
        {
            // If any achievement is marked complete and unclaimed... yep
            if(achievementComp.IsComplete)
            {
                string achievementID = achievementComp.gameObject.GetEntityTemplateId();
                bool isClaimed = GameState.Player.CheckClaimedAchievement(achievementID);
                if(!isClaimed)
                {
                    return true;
                }
            }
        }
        
        // No luck
        return false;
    }
    
    
    /// <summary>
    /// A different method here from all other parts of our game, this is based off knowing all requirements up front and always knowing we are talking about things that have happened in the past.
    /// Most other times the events that fire in the game are about what is currently happening.
    /// </summary>
    public void UpdateAchievementProgress(string counterName, double deltaVal, double defaultValue = 0)
    {
        // The player history returns a value that replaces deltaVal, and that value is what gets
        // sent to the platform network below.
        deltaVal = GameState.Player.UpdatePlayerHistory(counterName, deltaVal, defaultValue);

        if(allRequirements.Contains(counterName))
        {
            foreach(AchievementComponent achievementComp in ActiveAchievements)
            {
                if(achievementComp.Task.CounterName == counterName)
                {
                    string achievementID = achievementComp.gameObject.GetEntityTemplateId();
                    // The value is cast to int, so any fractional part is cut off before it is
                    // reported.
                    ServiceLocator.PlatformGamingNetworkManager.UpdateAchievement(achievementID, (int)deltaVal);
                }
            }
        }
        
        // Runs even when the counter matches no achievement; CheckAchievementProgress then does
        // nothing.
        CheckAchievementProgress(counterName);
    }

    public void CheckAchievementProgress(string counterName)
    {
        
        if(allRequirements.Contains(counterName))	//Is this requirement inside of our requirement list AKA does it relate to any achievement in the game???    
        {
            // Completed items are gathered first and removed after the loop, because removing from
            // ActiveAchievements while iterating it would throw.
            List<AchievementComponent> completedAchievements = new List<AchievementComponent>();
            
            foreach(AchievementComponent achievementComp in ActiveAchievements)
            {
                if(achievementComp.IsComplete)
                {
                    string achievementID = achievementComp.gameObject.GetEntityTemplateId();
                    bool isClaimed = GameState.Player.CheckClaimedAchievement(achievementID);
                    if(!isClaimed)
                    {
                        // Claiming happens automatically here as soon as an achievement reads
                        // complete; the player takes no separate step.
                        ClaimAchievement(achievementComp);
                        ServiceLocator.Stats.Count("Achievements.Earned", achievementComp.GetEntityTemplateId());
                        completedAchievements.Add(achievementComp);				
                    }
                }
            }
            
            foreach(AchievementComponent completedAchievementComp in completedAchievements)
            {
                ActiveAchievements.Remove(completedAchievementComp);
            }
        }
    }
    
    /// <summary>
    /// Marks the claim locally, tells the platform network, and queues a transaction, in that
    /// order, all under the same template id.
    /// </summary>
    public void ClaimAchievement(AchievementComponent aComp)
    {
        GameLog.warn("Completing achievement:  " + aComp.gameObject.GetEntityTemplateId());
        GameState.Player.ClaimAchievement(aComp.gameObject.GetEntityTemplateId());
        ServiceLocator.PlatformGamingNetworkManager.CompleteAchievement(aComp.gameObject.GetEntityTemplateId());
        
        ClaimAchievementTransaction txn = new ClaimAchievementTransaction(aComp.gameObject.GetEntityTemplateId());
        txn.queue();
    }

}
