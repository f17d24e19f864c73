/*
 * Runs shop purchases and answers shop and regen-item queries against entity templates and player
 * state. Each purchase flow records a start stat, then queues a validation transaction whose
 * success callback finishes it. PurchaseItem and OpenRegenItems apply grants only after the reply,
 * while shield, refill and resource purchases change player resources first and use the reply only
 * for stats. The query helpers read shop configuration shelves, ResourceComponent limits and the
 * player's daily counters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ShopManager	
{
	public delegate void CompleteCallback(IPurchaseResult result);
	
	/// <summary>
	/// Only one pending callback per flow is kept. Starting a second purchase before the first
	/// replies overwrites it, so both replies go to the latest caller.
	/// </summary>
	private CompleteCallback _PurchaseItemResultsCallback;
	private CompleteCallback _OpenRegenItemResultsCallback;

	/// <summary>
	/// Returns the Value of the first ConsumeResourceRequirement in the template's Purchase set.
	/// Every failed lookup logs a warning and falls through to the exception, so callers never get
	/// a default cost.
	/// </summary>
	public double GetPurchaseCost(string entityId)
	{
		GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityId, false);
		if(entityTemplate != null)
		{
			if(entityTemplate.HasComponent<ShopComponent>())
			{
				ShopComponent shopComponent = entityTemplate.GetComponent<ShopComponent>();
				if(shopComponent != null)
				{
					RequirementSet requirementSet = shopComponent.ShopRequirements.GetRequirementSetByName("Purchase");
					foreach(Requirement req in requirementSet.Requirements)
					{
						if (req.Type == "ConsumeResourceRequirement")
						{
							return req.Value;

						}

					}
					GameLog.warn("NO VALID REQUIREMENT");
				}
				else
				{
					GameLog.warn("SC WAS NULL");
				}
			}
			else
			{
				GameLog.warn("NO SHOP COMPONENT PRESENT");
			}
		}
		else
		{
			GameLog.warn("ET WAS NULL");
		}

		throw new System.Exception("Entity:" + entityId + " does not have a valid shop component!");

	}

	public void PurchaseItem(string entityId, CompleteCallback onResultsCallback)
	{
		ServiceLocator.Stats.Count("PurchaseItem.Start", entityId);
		ValidatePurchaseTransaction trans = new ValidatePurchaseTransaction(entityId, null);
		_PurchaseItemResultsCallback = onResultsCallback;

		trans.SuccessCallback = OnPurchaseItemComplete;
		trans.queue();
	}

	protected void OnPurchaseItemComplete(BaseTransaction trans)
	{
		ValidatePurchaseTransaction t = trans as ValidatePurchaseTransaction;
		// Nothing runs, not even the caller's callback, unless the reply has a success key. Its
		// boolean becomes Successful but does not gate the counter, parsing or grants below.
		if(t.ResultsRaw.ContainsKey("success"))
		{
			bool success = (bool)t.ResultsRaw["success"];
			ServiceLocator.Stats.Count("PurchaseItem.Complete", t.EntityId);
			GameState.Player.incrementCounter("chest_purchased_" + t.EntityId);

			ShopPurchaseResults result = new ShopPurchaseResults();
			result.EntityId = t.EntityId;
			result.Successful = success;
			result.Items = new Dictionary<string, int>();
			result.ItemsRaw = new List<Dictionary<string, int>>();
			result.Heroes = new Dictionary<string, EntityPersistentData>();

			if(t.ResultsRaw.ContainsKey("results"))
			{
				Dictionary<string, object> grants = t.ResultsRaw["results"] as Dictionary<string, object>;
				foreach(var entry in grants)
				{
					// The direct casts require the reply values to be boxed ints.
					result.Items[(string)entry.Key] = (int)entry.Value;
				}
			}

			if(t.ResultsRaw.ContainsKey("resultsRaw"))
			{
				List<object> items = t.ResultsRaw["resultsRaw"] as List<object>;
				foreach(Dictionary<string, object> dict in items)
				{
					Dictionary<string, int> tempDic = new Dictionary<string, int>();
					foreach(var entry in dict)
					{
						tempDic.Add((string)entry.Key, (int)entry.Value);
					}
					result.ItemsRaw.Add(tempDic);
				}
			}

			if(t.ResultsRaw.ContainsKey("heroes"))
			{
				Dictionary<string, object> heroes = t.ResultsRaw["heroes"] as Dictionary<string, object>;
				foreach(var entry in heroes)
				{
					// Each hero entry must carry Name, PersistentData and InstanceId; the outer
					// key becomes the key in result.Heroes.
					Dictionary<string, object> persistentDatas = entry.Value as Dictionary<string, object>;
					EntityPersistentData data = new EntityPersistentData();
					data.EntityTemplateId = persistentDatas["Name"].ToString();
					data.Load(persistentDatas["PersistentData"] as Dictionary<string, object>);
					data.EntityId = persistentDatas["InstanceId"] as string;

					result.Heroes[entry.Key] = data;
				}
			}

			//actually grant here
			CompletePurchaseOnClientSide(result.EntityId, result);
			
			// Client-side granting runs before the callback, so the caller sees player resources
			// already updated.
			_PurchaseItemResultsCallback(result);
		}
	}

	/// <summary>
	/// Meets the template's Purchase requirements locally, then grants only the e_resource_builders
	/// entry from Items, tracking it as a Shop event; other items are not granted here. The HUD
	/// sync runs even when the template or requirements fail, but not for a null entity id.
	/// </summary>
	protected void CompletePurchaseOnClientSide(string entityId, IPurchaseResult results)
	{
		if(entityId == null) 
		{
			return;
		}

		
		GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityId, false);
		if(entityTemplate != null)
		{
			if(entityTemplate.HasComponent<ShopComponent>())
			{
				ShopComponent shopComponent = entityTemplate.GetComponent<ShopComponent>();
				if(shopComponent != null)
				{
					RequirementSet requirementSet = shopComponent.ShopRequirements.GetRequirementSetByName("Purchase");
					if (requirementSet.CheckAndMeetRequirements(new Dictionary<string, object>()))
					{
						if(results.Items != null) 
						{
							foreach(string item in results.Items.Keys)
							{
								if(item == "e_resource_builders")
								{
									
									ServiceLocator.EventManager.Track(item, System.Convert.ToInt32(results.Items[item]), "Shop");
									GameState.Player.GrantResource(item, System.Convert.ToInt32(results.Items[item]));
								}
							}
						}
					}
				}
			}
		}

		ServiceLocator.UIManager.TownHUD.SyncHUD(true);
	}

	//NO HUD UPDATE IN HERE CAUSE IT CRASHES EVERYTHING BECAUSE MAINTENANCE
	protected void CompleteRegenItemsOnClientSide(string entityId, IPurchaseResult results)
	{
		// One unit of the opened item is consumed only if the template exists and the player holds
		// at least one. Builders from Items are granted in that same case; otherwise nothing
		// changes.
		if(entityId == null) 
		{
			return;
		}

		GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityId, false);

		if (entityTemplate != null && GameState.Player.GetResourceValue(entityId) > 0)
		{

			// Remove an item
			GameState.Player.GrantResource(entityId, -1);

			if (results.Items != null)
			{
				foreach (string item in results.Items.Keys)
				{
					if (item == "e_resource_builders")
					{

						ServiceLocator.EventManager.Track(item, System.Convert.ToInt32(results.Items[item]), "Shop");
						GameState.Player.GrantResource(item, System.Convert.ToInt32(results.Items[item]));
					}
				}
			}
		}
	}

	//Open Regen Items
	public void OpenRegenItems(string entityId, CompleteCallback onResultsCallback)
	{
		ServiceLocator.Stats.Count("OpenRegenItems.Start", entityId);
		ValidateRegenItemsTransaction trans = new ValidateRegenItemsTransaction(entityId, null);
		_OpenRegenItemResultsCallback = onResultsCallback;

		trans.SuccessCallback = OnOpenRegenItemsComplete;
		trans.queue();
	}

	protected void OnOpenRegenItemsComplete(BaseTransaction trans)
	{
		ValidateRegenItemsTransaction t = trans as ValidateRegenItemsTransaction;
		// This stat is recorded before the success check, so it is counted even for replies
		// without a success key.
		ServiceLocator.Stats.Count("PurchaseItem.Complete", t.EntityId);

		if(t.ResultsRaw.ContainsKey("success"))
		{

			ShopPurchaseResults result = ServiceLocator.ShopManager.GeneratePurchaseResults(t.EntityId, t.ResultsRaw);
			CompleteRegenItemsOnClientSide(result.EntityId, result);
			
			_OpenRegenItemResultsCallback(result);
		}
	}

	/// <summary>
	/// Throws when success is missing, so callers check that key first. Items is filled only for a
	/// successful reply: success false with results {a:2} gives an empty Items. ItemsRaw and Heroes
	/// are filled either way.
	/// </summary>
	public ShopPurchaseResults GeneratePurchaseResults(string entityId, System.Collections.Generic.Dictionary<string, object> ResultsRaw)
	{
		bool success = (bool)ResultsRaw["success"];

		ShopPurchaseResults result = new ShopPurchaseResults();
		result.EntityId = entityId;
		result.Successful = success;
		result.Items = new Dictionary<string, int>();
		result.ItemsRaw = new List<Dictionary<string, int>>();
		result.Heroes = new Dictionary<string, EntityPersistentData>();

		if(result.Successful && ResultsRaw.ContainsKey("results"))
		{
			Dictionary<string, object> grants = ResultsRaw["results"] as Dictionary<string, object>;
			foreach(var entry in grants)
			{
				result.Items[(string)entry.Key] = (int)entry.Value;
			}
		}
		
		if(ResultsRaw.ContainsKey("resultsRaw"))
		{
			List<object> items = ResultsRaw["resultsRaw"] as List<object>;
			foreach(Dictionary<string, object> dict in items)
			{
				Dictionary<string, int> tempDic = new Dictionary<string, int>();
				foreach(var entry in dict)
				{
					tempDic.Add((string)entry.Key, (int)entry.Value);
				}
				result.ItemsRaw.Add(tempDic);
			}
		}

		if(ResultsRaw.ContainsKey("heroes"))
		{
			Dictionary<string, object> heroes = ResultsRaw["heroes"] as Dictionary<string, object>;
			foreach(var entry in heroes)
			{
				Dictionary<string, object> persistentDatas = entry.Value as Dictionary<string, object>;
				EntityPersistentData data = new EntityPersistentData();
				data.EntityTemplateId = persistentDatas["Name"].ToString();
				data.Load(persistentDatas["PersistentData"] as Dictionary<string, object>);
				data.EntityId = persistentDatas["InstanceId"] as string;

				result.Heroes[entry.Key] = data;
			}
		}

		return result;
	}

	public void PurchaseShield(string entityId, double amount)
	{
		ServiceLocator.Stats.Count("PurchaseShield.Start", entityId);
		GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityId, false);

		// The player must already own at least one of the shield item. It is consumed and the
		// shield applied locally before the transaction is queued. If any check fails, nothing
		// happens and no caller is notified.
		if (entityTemplate != null && GameState.Player.GetResourceValue(entityId) > 0)
		{
			ShopComponent shopComponent = entityTemplate.GetComponent<ShopComponent>();
			if(shopComponent != null)
			{
				RequirementSet requirementSet = shopComponent.ShopRequirements.GetRequirementSetByName("Purchase");
				
				if (requirementSet.CheckAndMeetRequirements(new Dictionary<string, object>())) 
				{
					// Remove an item
					GameState.Player.GrantResource(entityId, -1);

					// Apply Shield
					GameState.Player.GrantShield(amount);

					ValidateShieldPurchaseTransaction shieldTransaction = new ValidateShieldPurchaseTransaction(entityId);
					shieldTransaction.SuccessCallback = OnShieldPurchaseComplete;
					shieldTransaction.queue();
				}
			}
		}
	}

	protected void OnShieldPurchaseComplete(BaseTransaction trans)
	{
		ValidateShieldPurchaseTransaction t = trans as ValidateShieldPurchaseTransaction;
		// The reply only feeds stats; local changes made in PurchaseShield stay as they are,
		// whatever it contains.
		if(t.ResultsRaw.ContainsKey("success"))
		{
			ServiceLocator.Stats.Count("PurchaseShield.Complete", t.EntityId);
		}
	}

	//Refill Cap Item
	public void PurchaseResourceRefill(string entityId, string resource, double amount, double cost)
	{
		ServiceLocator.Stats.Count("PurchaseResourceRefill.Start", entityId);
		
		// Premium is spent before granting: with 50 premium and a cost of 50 the check passes and
		// leaves 0. The tracked amount is truncated by the int cast, so 2.7 tracks 2 while 2.7 is
		// granted.
		if (GameState.Player.GetResourceValue("e_resource_premium") >= cost)
		{
			// Remove premium
			GameState.Player.GrantResource("e_resource_premium", cost * -1);

			ServiceLocator.EventManager.Track(resource, (int)amount, "Shop");
			GameState.Player.GrantResource(resource, amount);

			ValidateResourceRefillPurchaseTransaction c = new ValidateResourceRefillPurchaseTransaction(entityId);
			c.SuccessCallback = OnResourceRefillPurchaseComplete;
			c.queue();
		}
	}

	protected void OnResourceRefillPurchaseComplete(BaseTransaction trans)
	{
		ValidateResourceRefillPurchaseTransaction t = trans as ValidateResourceRefillPurchaseTransaction;
		if(t.ResultsRaw.ContainsKey("success"))
		{
			ServiceLocator.Stats.Count("PurchaseResourceRefill.Complete", t.EntityId);
		}
	}

	public void PurchaseResource(string entityId, double amount)
	{
		ServiceLocator.Stats.Count("PurchaseResource.Start", entityId);
		GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityId, false);

			ShopComponent shopComponent = entityTemplate.GetComponent<ShopComponent>();
			if(shopComponent != null)
			{
				RequirementSet requirementSet = shopComponent.ShopRequirements.GetRequirementSetByName("Purchase");
				
				// No premium balance is checked here. The purchase goes ahead whenever the
				// Purchase requirement set is met, and the amount is granted before the validation
				// transaction is queued.
				if (requirementSet.CheckAndMeetRequirements(new Dictionary<string, object>())) 
				{
					ServiceLocator.EventManager.Track(entityId, (int)amount, "Shop");
					GameState.Player.GrantResource(entityId, amount);

					ValidateResourcePurchaseTransaction c = new ValidateResourcePurchaseTransaction(entityId, amount);
					c.SuccessCallback = OnResourcePurchaseComplete;
					c.queue();

				}
			}
		
	}

	protected void OnResourcePurchaseComplete(BaseTransaction trans)
	{
		ValidateResourcePurchaseTransaction t = trans as ValidateResourcePurchaseTransaction;
		if(t.ResultsRaw.ContainsKey("success"))
		{
			ServiceLocator.Stats.Count("PurchaseResource.Complete", t.EntityId);
		}
	}

	//Ease of use methods
	public int TotalBuildingsAvailableForPlacement()
	{
		int totalBuildings = 0;
		bool Locked = false;
		ShopConfigurationComponent shopConfigComponent = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_shop_configuration", false).GetComponent<ShopConfigurationComponent>();		
		ShelfData shelf = shopConfigComponent.GetShelfData("Buildings");

		//shelf.Contents is list of entries on the shelf, loop through each entry
		foreach(EntryData entry in shelf.Contents)
		{
			// Locked is reset for every shelf entry, so one locked building does not hide the ones
			// after it.
			Locked = false;
			GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entry.EntityId, false);
			//get the corresponding entityTemplate
			if(entityTemplate != null && entityTemplate.HasComponent<ShopComponent>())
			{
				ShopComponent shopComponent = entityTemplate.GetComponent<ShopComponent>();
				// Entries missing a template or ShopComponent, or failing Visible, are skipped
				// entirely and are neither counted nor treated as locked.
				if(shopComponent.ShopRequirements.Check("Visible").Success)
				{
					//if the Locked requirements are not met, the building is locked; otherwise add to total buildings
					if(shopComponent.ShopRequirements.HasRequirements("Locked"))
					{
						if(!shopComponent.ShopRequirements.Check("Locked").Success)
						{
							Locked = true;
						}
					}
					if(!Locked)
					{
						totalBuildings++;
					}
				}
			}
		}
		return totalBuildings;	
	}

	public int TotalRegenItemsCount()
	{
		int totalItems = 0;
		ShopConfigurationComponent shopConfigComponent = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_shop_configuration", false).GetComponent<ShopConfigurationComponent>();		
		ShelfData shelf = shopConfigComponent.GetShelfData("Treasure");
		//shelf.Contents is list of entries on the shelf, loop through each entry
		foreach(EntryData entry in shelf.Contents)
		{
			GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entry.EntityId, false);
			//get the corresponding entityTemplate
			if(entityTemplate != null && entityTemplate.HasComponent<ShopComponent>())
			{
				ShopComponent shopComponent = entityTemplate.GetComponent<ShopComponent>();

				// Uses the same visible-and-unlocked filter as
				// TotalBuildingsAvailableForPlacement. Each passing entry adds the player's
				// current count of that item rather than 1, so entries holding 2 and 3 give 5.
				if(shopComponent.ShopRequirements.Check("Visible").Success &&
				   (!shopComponent.ShopRequirements.HasRequirements("Locked") ||
				   (shopComponent.ShopRequirements.Check("Locked").Success)))
				{
					totalItems += GetRemainingAmountOfRegenItems(entry.EntityId);
				}
			}
		}
		return totalItems;
	}

	/// <summary>
	/// Returns true only for LimitedRegen resources whose daily counter, keyed by the template id,
	/// is below MaxRegenPerDay. With a max of 3, two openings give true and three give false.
	/// Missing templates, components or daily counters give false.
	/// </summary>
	public bool HasDailyResetsLeft(string entityId) 
	{
		GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityId, false);
		
		if(entityTemplate != null && entityTemplate.HasComponent<ResourceComponent>()) 
		{
			ResourceComponent resourceComp = entityTemplate.GetComponent<ResourceComponent>();
			if(GameState.Player.DailyCounters != null)
			{	
				int TimesOpenedToday = 0;
				if(resourceComp.LimitedRegen)
				{
					if (GameState.Player.DailyCounters.Keys.Contains(resourceComp.gameObject.GetEntityTemplateId()))
					{
						TimesOpenedToday = Convert.ToInt32(GameState.Player.GetDailyCounterValue(resourceComp.gameObject.GetEntityTemplateId(), 0));
					}
					if(TimesOpenedToday < resourceComp.MaxRegenPerDay)
					{
						return true;
					}
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Returns 0 when the template, component or daily counters are missing.
	/// </summary>
	public int GetNumberOfRegenLeftForDay(string entityId)
	{
		GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityId, false);
		
		if(entityTemplate != null && entityTemplate.HasComponent<ResourceComponent>()) 
		{
			ResourceComponent resourceComp = entityTemplate.GetComponent<ResourceComponent>();
			if(GameState.Player.DailyCounters != null)
			{
				int TimesOpenedToday = 0;
				if (resourceComp.LimitedRegen)
				{
					if (GameState.Player.DailyCounters.Keys.Contains(resourceComp.gameObject.GetEntityTemplateId()))
					{
						TimesOpenedToday = Convert.ToInt32(GameState.Player.GetDailyCounterValue(resourceComp.gameObject.GetEntityTemplateId(), 0));
					}
					// No clamping is applied: a max of 3 with 4 recorded openings returns -1.
					return resourceComp.MaxRegenPerDay - TimesOpenedToday;
				}
				else
				{
					// Resources without a daily limit report the player's current amount,
					// truncated toward zero by the cast.
					return (int)GameState.Player.GetResourceValue(entityId);
				}
			}
		}
		return 0;
		
	}

	public bool HasRegenItems(string entityId)
	{
		// Only a strictly positive amount counts; zero or negative values give false.
		if(GameState.Player.GetResourceValue(entityId, false) > 0)
		{
			return true;
		}
		return false;
	}

	public int TimeLeftUntilNextRegenItem(string entityId)
	{
		return GameState.Player.GetTimeUntilNextTick(entityId);
	}

	public string NextRegenResetTime()
	{
		return GameState.Player.NextRegenResetTime();
	}

	public int GetMaxAmountOfRegenItems(string entityTemplateId)
	{
		// Stays -1 for a missing template or ResourceComponent, and for resources with Regen off.
		// The check uses Regen, not LimitedRegen, so unlimited regen items still report
		// MaxRegenPerDay.
		int value = -1;

		GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId, false);
		if(entityTemplate != null && entityTemplate.HasComponent<ResourceComponent>())
		{
			ResourceComponent res = entityTemplate.GetComponent<ResourceComponent>();
			if(res.Regen)
			{
				value = res.MaxRegenPerDay;	
			}
		}
		return value;
	}

	public int GetRemainingAmountOfRegenItems(string entityId)
	{
		// Convert.ToInt32 rounds to nearest with ties to even, so 3.7 gives 4 and 2.5 gives 2,
		// unlike the truncating cast in GetNumberOfRegenLeftForDay.
		return Convert.ToInt32(GameState.Player.GetResourceValue(entityId, false));
	}

	public int GetDailyCounter(string entityId)
	{
		return Convert.ToInt32(GameState.Player.GetDailyCounterValue(entityId, 0));
	}
	
	/// <summary>
	/// Any IEnumerable, strings included, is flattened element by element, so "ab" yields
	/// {"a","b"}. Null fails the IEnumerable test and gives an empty array; other values become a
	/// one-element array.
	/// </summary>
	private string[] ToStringArray(object arg) {
		IEnumerable enumerable = arg as IEnumerable;
		if(enumerable != null)
			return enumerable.Cast<object>().Select(x => x.ToString()).ToArray();
		if(arg == null)
			return new string[]{};
		return new string[]{ arg.ToString() };
	}
}
