/*
 * Runs gear enchantment: EnchantGear checks and spends materials, then queues a transaction whose
 * completion handler raises, lowers or keeps the slot's level and calls the matching stored
 * callback. Levels live in the hero's EnchantmentLevels array indexed by gear slot, and costs,
 * chances and bonuses come from master tuning elements matched by level. Only one set of callbacks
 * is kept, so a second EnchantGear before the first completes replaces the callbacks used for
 * both. The level cap is the lower of a rarity limit and the capacity of the first map fixture
 * with an EnchantmentComponent.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class EnchantmentManager
{
	/// <summary>
	/// Set on every EnchantGear call and read at completion; each callback's first parameter
	/// receives the GearEntry.
	/// </summary>
	private EventDelegate enchantGearSuccessCallback;
	private EventDelegate enchantGearBreakCallback;
	private EventDelegate enchantGearNeutralCallback;
	
	public EnchantmentManager()
	{
	
	}
	
	public void EnchantGear(GearEntry gear, Dictionary<string, double> selectedGearToConsume, string catalystEtID, string protectionEtID, EventDelegate successCallback, EventDelegate breakCallback, EventDelegate neutralCallback)
	{
		enchantGearSuccessCallback = successCallback;
		enchantGearBreakCallback = breakCallback;
		enchantGearNeutralCallback = neutralCallback;
		
		// Null ids become empty so the transaction and stats always get a string; an empty id
		// spends no catalyst or protection item.
		if(catalystEtID == null)
			catalystEtID = string.Empty;
		if(protectionEtID == null)
			protectionEtID = string.Empty;
		
		int nextEnchantmentLevel = GetNextGearEnchantmentLevel(gear.Hero, gear.Slot);
		int materialsRequired = GetEnchantmentMaterialCostForLevel(nextEnchantmentLevel);
		double shardsAvailable = GameState.Player.GetResourceValue("e_resource_enchantment_material");
		
		// Determine how much of the required material can come directly from player resources
		int shardsConsumed = (int)Mathf.Min((float)shardsAvailable, (float)materialsRequired);
		
		// Add how much materials selected gear can supply
		int supplementalShardsConsumed = 0;
		foreach(KeyValuePair<string, double> kvp in selectedGearToConsume)
		{
			// Each selected item supplies its material amount times the chosen count, with the
			// count truncated to int.
			supplementalShardsConsumed += GetEnchantmentMaterialAmount(kvp.Key) * (int)kvp.Value;
		}
		
		// Ensure that enough materials are present
		if(shardsConsumed + supplementalShardsConsumed >= materialsRequired)
		{				
			//Consume Supplemental Enchantment Materials		
			foreach(KeyValuePair<string, double> kvp in selectedGearToConsume)
			{
				GameState.Player.GrantResource(kvp.Key, -1.0 * kvp.Value, false);
			}
			
			//Consume Player Enchantment Materials and other resources
			GameState.Player.GrantResource("e_resource_enchantment_material", -1 * shardsConsumed, false);
			if(!string.IsNullOrEmpty(catalystEtID))
				GameState.Player.GrantResource(catalystEtID, -1, false);
			if(!string.IsNullOrEmpty(protectionEtID))
				GameState.Player.GrantResource(protectionEtID, -1, false);
			
			ServiceLocator.EventManager.Track("e_resource_enchantment_material", shardsConsumed + supplementalShardsConsumed, "EnchantGear");
			
			EnchantGearTransaction txn = new EnchantGearTransaction(gear, selectedGearToConsume, catalystEtID, protectionEtID);
			txn.SuccessCallback = OnEnchantGearCompleted;
			txn.queue();
			// nextEnchantmentLevel-1 is the slot's level before this attempt.
			ServiceLocator.Stats.Count("EnchantmentStart", gear.GearId, (nextEnchantmentLevel-1).ToString(), txn.CatalystEtID, txn.ProtectionEtID);
		}
	}
	
	private void OnEnchantGearCompleted(BaseTransaction txn)
	{
		EnchantGearTransaction enchantTxn = txn as EnchantGearTransaction;
		EntityPersistentData heroData = enchantTxn.Gear.Hero;
		string gearId = enchantTxn.Gear.GearId;
		int slot = enchantTxn.Gear.Slot;
		
		if(enchantTxn.Enchanted)
		{
			// The level is re-read from the hero data at completion, so the new level is one above
			// whatever the slot holds then.
			int nextEnchantmentLevel = GetNextGearEnchantmentLevel(heroData, slot);
			SetGearEnchantmentLevel(heroData, slot, nextEnchantmentLevel);
			ServiceLocator.Stats.Count("EnchantmentComplete",  "Enchanted",gearId, nextEnchantmentLevel.ToString(), enchantTxn.CatalystEtID, enchantTxn.ProtectionEtID);
			ServiceLocator.EventManager.Track("enchant_gear", 1);
			if(enchantGearSuccessCallback != null)
			{
				enchantGearSuccessCallback.parameters[0].value = enchantTxn.Gear;
				enchantGearSuccessCallback.Execute();
			}
				
		}
		else if(enchantTxn.Broken)
		{
			// Breaking lowers the level by one, never below 0.
			int previousEnchantmentLevel = GetPreviousGearEnchantmentLevel(heroData, slot);
			SetGearEnchantmentLevel(heroData, slot, previousEnchantmentLevel);
			ServiceLocator.Stats.Count("EnchantmentComplete", "Broken", gearId, previousEnchantmentLevel.ToString(), enchantTxn.CatalystEtID, enchantTxn.ProtectionEtID);
			ServiceLocator.EventManager.Track("enchant_gear", -1);
			if(enchantGearBreakCallback != null)
			{
				enchantGearBreakCallback.parameters[0].value = enchantTxn.Gear;
				enchantGearBreakCallback.Execute();
			}				
		}
		else
		{
			// In the unaltered case the stats event is sent only when a neutral callback was
			// supplied.
			if(enchantGearNeutralCallback != null)
			{			
				int currentEnchantmentLevel = GetGearEnchantmentLevel(heroData, slot);
				ServiceLocator.Stats.Count("EnchantmentComplete", "Unaltered", gearId, currentEnchantmentLevel.ToString(), enchantTxn.CatalystEtID, enchantTxn.ProtectionEtID);
					
				enchantGearNeutralCallback.parameters[0].value = enchantTxn.Gear;
				enchantGearNeutralCallback.Execute();
			}
		}
	}
	
	public double GrantEnchantmentMaterialForPromotion(StatisticsData heroStats)
	{
		// Use the enchantment level of the promotion enchantment, to calculate how much material to grant to the player
		double nextLevelMaterialGrant = 0;
		
		// Each enchanted level in every slot refunds its cost times the rate: with costs 10 and 20
		// for levels 1 and 2, rate 0.5, and slots at levels 2 and 1, the grant is (10+20)*0.5 +
		// 10*0.5 = 20.
		for(int i=0;i<heroStats.EnchantmentLevels.Length; i++)
		{
			for(int j = 1; j <= heroStats.EnchantmentLevels[i]; ++j)
			{
				nextLevelMaterialGrant += GetEnchantmentMaterialCostForLevel(j) * MasterTuningComponent.Instance.EnchantmentMaterialPromotionGrantRate;
			}
		}
		
		if(nextLevelMaterialGrant > 0)
			GameState.Player.GrantResource("e_resource_enchantment_material", nextLevelMaterialGrant, false);
		
		// Reset all gear enchantments
		for(int i=0;i<6;i++)
		{
			heroStats.EnchantmentLevels[i] = 0;			
		}
		
		// Inform server of enchantment reset upon heroic reincarnation
		RefundEnchantmentMaterialTransaction txn = new RefundEnchantmentMaterialTransaction(heroStats.Data.EntityId);
		txn.queue();
		
		return nextLevelMaterialGrant;
	}
	
	public int GetEnchantmentMaterialCostForLevel(int level)
	{		
		EnchantmentLevelElement masterTuning = GetEnchantmentLevelElement(level);
		if(masterTuning != null)
			return masterTuning.EnchantmentMaterialCost;
		
		// -1 marks a level with no tuning element; the chance getters use the same marker, while
		// GetEnchantmentBonusForLevel returns 0 instead.
		return -1;
	}
	
	public double GetSuccessChanceForLevel(int level)
	{
		EnchantmentLevelElement masterTuning = GetEnchantmentLevelElement(level);
		if(masterTuning != null)
			return masterTuning.SuccessChance;
		
		return -1;
	}
	
	public double GetBreakChanceForLevel(int level)
	{
		EnchantmentLevelElement masterTuning = GetEnchantmentLevelElement(level);
		if(masterTuning != null)
			return masterTuning.BreakChance;
		
		return -1;
	}
	
	public double GetEnchantmentBonusForLevel(int level)
	{
		EnchantmentLevelElement masterTuning = GetEnchantmentLevelElement(level);
		if(masterTuning != null)
			return masterTuning.EnchantmentBonus;
		
		return 0;
	}
	
	public EnchantmentLevelElement GetEnchantmentLevelElement(int level)
	{
		EnchantmentLevelElement[] els = MasterTuningComponent.Instance.EnchantmentLevelElements.ToArray();
		// Returns the first element whose Level matches, or null when none does.
		for(int i=0;i<els.Length;i++)
		{
			if(els[i].Level == level)
			{
				return els[i];
			}
		}
		
		return null;
	}
	
	public void SetGearEnchantmentLevel(EntityPersistentData heroData, int slot, int enchantLevel)
	{
		heroData.Stats.EnchantmentLevels[slot] = enchantLevel;
	}
	
	public int GetNextGearEnchantmentLevel(EntityPersistentData heroData, int slot)
	{
		return GetGearEnchantmentLevel(heroData, slot) + 1;
	}
	
	public int GetGearEnchantmentLevel(EntityPersistentData heroData, int slot)
	{
		return heroData.Stats.EnchantmentLevels[slot];
	}
	
	public int GetPreviousGearEnchantmentLevel(EntityPersistentData heroData, int slot)
	{
		return Mathf.Max(0, heroData.Stats.EnchantmentLevels[slot] - 1);
	}
	
	public bool MaxEnchantmentLevelForGearReached(GearEntry gear)
	{
		int maxEnchantmentLevel = GetMaxEnchantmentLevelForGear(gear.GearId);
		int currentEnchantmentLevel = GetGearEnchantmentLevel(gear.Hero, gear.Slot);
		
		// When the gear has no enchantment rarity the cap is -1, so any level of 0 or more counts
		// as reached.
		return currentEnchantmentLevel >= maxEnchantmentLevel;
	}
	
	public int GetMaxEnchantmentLevelForGear(string gearId)
	{
		int maxEnchantmentLevel = -1;
		
		GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(gearId);
		ItemComponent item = template.GetComponent<ItemComponent>();
		if(item == null || item.EnchantmentMaterial == null || string.IsNullOrEmpty(item.EnchantmentMaterial.Rarity))
		{
			return maxEnchantmentLevel;
		}
		
		EnchantmentRestrictionElement[] elements = MasterTuningComponent.Instance.EnchantmentRestrictions.ToArray();
		foreach(EnchantmentRestrictionElement element in elements)
		{
			// The loop does not stop at a match, so the last restriction with a matching rarity
			// wins; with no match the cap stays -1.
			if(string.Equals(element.Rarity, item.EnchantmentMaterial.Rarity))
			{
				maxEnchantmentLevel = element.MaxEnchantmentLevel;
			}
		}
		
		int allowedEnchantmentLevel = GetCurrentEnchantmentCapacity();
		// A rarity limit of 5 with fixture capacity 3 gives 3; with no such fixture the capacity
		// is 0, so the cap is 0.
		return Mathf.Min(maxEnchantmentLevel, allowedEnchantmentLevel);
	}
	
	public int GetCurrentEnchantmentCapacity()
	{
		// Returns the capacity of the first fixture whose template has an EnchantmentComponent, in
		// the Fixtures dictionary's enumeration order.
		foreach(EntityPersistentData fixture in GameState.Map.Fixtures.Values)
		{
			GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(fixture.EntityTemplateId);
			if(template != null && template.HasComponent<EnchantmentComponent>())
			{
				return template.GetComponent<EnchantmentComponent>().EnchantmentLevelCapacity;
			}
		}
		
		return 0;
	}
	
	public int GetEnchantmentMaterialAmount(string itemEtID)
	{
		GameObject itemTempate = ServiceLocator.EntityTemplates.getEntityTemplateByName(itemEtID);
		ItemComponent itemComponent = itemTempate.GetComponent<ItemComponent>();		
		// Items without an ItemComponent supply no material.
		if(itemComponent == null)
			return 0;
		
		return itemComponent.GetEnchantmentMaterialAmount();
	}
}
