/*
 * Reads VIP tiers and purchasable durations from a JSON resource and answers questions about the
 * player's VIP state. The level comes from the player's e_resource_vip amount compared with each
 * tier's ascending vipResourceRequired threshold. Activation stores a millisecond end time in the
 * "VipActive" ticker; IsVipActive, the renewal prompt and the remaining time all read that ticker.
 * The bonus methods multiply a value by a field of the current tier, and only while VIP is active.
 * init must run first, since every lookup indexes the loaded lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VipManager  {
	protected Dictionary<string,object> rawData;
	protected List<object> rawLevels;
	protected List<object> rawTimes;
	protected List<Dictionary<string,object>> levels = new List<Dictionary<string,object>>();
	protected List<Dictionary<string,object>> times = new List<Dictionary<string,object>>();
		
	public VipManager () {		
	}
		
	public int LevelCount
	{
		get { return levels.Count; }
	}
		
	public void init () {
		// The config needs "levels" and "times" arrays of objects; each entry is kept as a
		// dictionary for field lookups by index.
		TextAsset resource = (TextAsset)UnityEngine.Resources.Load("Data/vip_config.json");
		rawData = Json.Deserialize(resource.text) as Dictionary<string,object>;
		rawLevels = rawData["levels"] as List<object>;

		for (int i = 0; i < rawLevels.Count; i++)
		{
			Dictionary<string,object> curLevel = rawLevels[i] as Dictionary<string,object>;
			levels.Add(curLevel);
		}
		
		rawTimes = rawData["times"] as List<object>;

		for (int i = 0; i < rawTimes.Count; i++)
		{
			Dictionary<string,object> curTime = rawTimes[i] as Dictionary<string,object>;
			times.Add(curTime);
		}
	}
	
	public bool ShouldPromptVipRenew()
	{
		// Prompts only after VIP lapsed: not active now, renewal not yet seen, and a non-negative
		// ticker, which shows an earlier activation.
		if(IsVipActive())
			return false;
		if(GameState.Player.GetFlagValue("hasSeenVipRenew")>0)
			return false;
		if(GetVipActiveTimestamp()<0)
			return false;
		return true;
	}
	
	public double GetDurationForIndex(int index)
	{
		return Convert.ToDouble(times[index]["duration"]);
	}
	
	public double GetCostForIndex(int index)
	{
		return Convert.ToDouble(times[index]["cost"]);
	}
		
	public double GetValueForField(int level, string fieldRequested)
	{		
		return Convert.ToDouble(levels[level][fieldRequested]);
	}
	
	public double GetValueForField(string fieldRequested)
	{
		return GetValueForField(GetCurrentLevel(),fieldRequested);
	}
	
	public double GetPointsToNextLevel()
	{
		int currentLevel = GetCurrentLevel();
		// At the top tier there is no next threshold to index, so this returns 0.
		if(currentLevel >= MaxLevel)
		{
			//Dont break the universe!
			return 0;
		}
		// With thresholds 0, 100 and 300 and 150 VIP points, the level is 1, so the result is 300
		// - 150 = 150.
		double next = GetValueForField(currentLevel+1,"vipResourceRequired");
		return next - GameState.Player.GetResourceValue("e_resource_vip");
	}
	
	public int MaxLevel
	{
		// With no levels loaded this is -1.
		get { return levels.Count-1; }
	}
	
	public double GetPercentageOfLevelComplete()
	{
		int currentLevel = GetCurrentLevel();
		if(currentLevel == MaxLevel)
		{
			//they are at max dude. gtfo.
			return 1;
		}
		double lower = GetValueForField(currentLevel,"vipResourceRequired");
		double upper = GetValueForField(currentLevel+1,"vipResourceRequired");
		double diff = upper - lower;
		double gap = GameState.Player.GetResourceValue("e_resource_vip") - lower;
		// The same example gives (150 - 100) / (300 - 100) = 0.25.
		return gap/diff;
	}
	
	public int GetLevelForResourceAmount(double amountOfVip)
	{
		// Assumes ascending thresholds and stops at the first one not reached. With 0, 100 and
		// 300, an amount of 150 gives level 1; an amount below every threshold gives 0.
		int currentLevel = 0;
		for(int i=0;i<levels.Count;i++)
		{
			double required = GetValueForField(i,"vipResourceRequired");
			if(amountOfVip >= required)
			{
				currentLevel = i;
			}
			else
			{
				break;
			}
		}
		return currentLevel;
	}
	
	public int GetCurrentLevel()
	{
		int level = GetLevelForResourceAmount(GameState.Player.GetResourceValue("e_resource_vip"));
		// The first time each level is seen, a stat is counted and a flag is set. Every caller
		// triggers this check, including the field lookups for the current level.
		if(!GameState.Player.HasSeenFlag("VIP_level_"+level))
		{
			ServiceLocator.Stats.Count("VIP.Level"+level);
			GameState.Player.incrementFlag("VIP_level_"+level);
		}
		return level;
	}
	
	public string GetCurrentLevelFriendlyName()
	{
		// Levels are zero-based internally, so the displayed name is one higher.
		return (GetCurrentLevel()+1).ToString();
	}
	
	public void ActivateVip(int index)
	{
		double time = GetDurationForIndex(index);
		// The duration is in seconds and is converted to milliseconds: 86400 extends the end time
		// by 86,400,000 ms.
		double endTime = GameState.Player.PlayerNowTime + (time*1000); //*1000 to convert to milliseconds
		GameState.Player.AddTicker("VipActive", endTime);
		ActivateVipTransaction activate = new ActivateVipTransaction(index);
		activate.queue();
		ServiceLocator.LocalNotifManager.ScheduleAllNotifs();
		// Clears the seen flag so the renewal prompt can show again after this period ends.
		GameState.Player.setFlag("hasSeenVipRenew",0);
	}
	
	public double GetVipActiveTimestamp()
	{
		return GameState.Player.GetTicker("VipActive");
	}
	
	public bool IsVipActive()
	{
		// The global disable takes priority over the free activation flag.
		if(!GameConstants.ENABLE_VIP)
		{
			return false;
		}
		if(GameConstants.ENABLE_FREE_VIP_ACTIVATION)
		{
			return true;
		}
		double endTime = GetVipActiveTimestamp();
		if(endTime < 0)
		{
			return false;
		}
		if(endTime < GameState.Player.PlayerNowTime)
		{
			return false;
		}
		return true;
	}
	
	public double GetVipTimeMSRemaining()
	{
		double endTime = GetVipActiveTimestamp();
		if(endTime < 0)
		{
			return 0;
		}
		// Once the end time has passed, this value becomes negative.
		return endTime-GameState.Player.PlayerNowTime;
	}
	
	public double GetResearchEarlyTime()
	{
		return GetValueForField("researchClaimEarly");
	}
		
	public double CheckRegenBonus(string entityId, double value)
	{
		double amountAdditional = 0;
		if(!IsVipActive())
		{
			return amountAdditional;
		}
		// Ids other than the two energy types add nothing; results are floored, so 10 × 0.25 gives
		// 2.
		switch(entityId)
		{
			case "e_resource_energy":
				amountAdditional = Math.Floor(value*GetValueForField("energyRegenTimer"));
				break;
			case "e_resource_pvp_energy":
				amountAdditional = Math.Floor(value*GetValueForField("arenaEnergyTimer"));
				break;
		}
		return amountAdditional;
	}
	
	public double RunVipCheck(string entityId, double value)
	{
		double amountAdditional = 0;
		if(!IsVipActive())
		{
			return amountAdditional;
		}
		switch(entityId)
		{
			// Bonuses are floored: 100 coins with a goldBonus of 0.15 adds 15.
			case "e_resource_coin":
				//increment gold by bonus
				amountAdditional = Math.Floor(value*GetValueForField("goldBonus"));
				break;
			case "e_resource_xp_crystal":
				//increment essence by bonus
				amountAdditional = Math.Floor(value*GetValueForField("essenceBonus"));
				break;
			case "e_resource_energy":
				amountAdditional = Math.Floor(value*GetValueForField("energyRegenTimer"));
				break;
			case "e_resource_pvp_energy":
				amountAdditional = Math.Floor(value*GetValueForField("arenaEnergyTimer"));
				break;
		}
		return amountAdditional;
	}

	
		
}
