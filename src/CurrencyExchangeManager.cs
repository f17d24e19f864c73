/*
 * Quotes how much of other resources the player must pay to obtain an amount of a wanted resource,
 * using a rate table that Init parses from a tuning template's raw JSON. Init must run before any
 * quote, since every lookup reads that table. GetAvailableCurrencyExchanges builds one offer per
 * paying resource listed under the wanted resource and prices each with computeExchangeRate.
 * CanExchangeForCurrency and GetBestAvailableExchange both build on that list, the latter dropping
 * offers over a cap and picking the one closest to what the player already holds.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class CurrencyExchangeManager
{
	private Dictionary<string, System.Object> CurrencyConversionTable;
	
	public CurrencyExchangeManager()
	{	
		
	}

	public void Init()
	{
		GameObject masterTuningEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_master_currency_exchange_rates");
		
		string table_payload = masterTuningEntity.GetComponent<MasterTuningComponent>().RawTuning;
		CurrencyConversionTable = Json.Deserialize(table_payload) as Dictionary<string, System.Object>;
	}
	
	public bool CanExchangeForCurrency(string resourceRequired, int resourceAmountRequired)
	{
		// True when the amount is positive and the table lists at least one paying resource for
		// the wanted one; affordability is not checked here.
		return GetAvailableCurrencyExchanges(resourceRequired, resourceAmountRequired).Count > 0;			
	}
	
	public CurrencyExchangeOffer GetBestAvailableExchange(string resourceRequired, int resourceAmountRequired)
	{
		List<CurrencyExchangeOffer> exchangeOffers = GetAvailableCurrencyExchanges(resourceRequired, resourceAmountRequired);
		
		CurrencyExchangeOffer bestExchange = null;
		// Starting at int.MaxValue makes the first affordable offer win, and the result stays null
		// when no offer is affordable.
		int bestResourcesNeededLeftOver = int.MaxValue;
		foreach(CurrencyExchangeOffer offer in exchangeOffers)
		{
			int exchangeAmount = offer.CurrencyToBuyWithQuantity;
			string resource = offer.CurrencyToBuyWith;
			GameObject resourceTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(resource);
			ResourceComponent resourceComponent = resourceTemplate.GetComponent<ResourceComponent>();
			bool affordable = true;
			// An offer is dropped only when the paying resource's template names a
			// MaxQuantityResource and the player's value of that resource is below the price;
			// templates without one pass.
			if(resourceComponent != null && !String.IsNullOrEmpty(resourceComponent.MaxQuantityResource))
			{
				if(GameState.Player.GetResourceValue(resourceComponent.MaxQuantityResource) < exchangeAmount)
				{
					affordable = false;
				}
			}
			// Prefer the affordable exchange that leaves the least of the paying resource still needed
			if(affordable)
			{
				// This goes negative when the player holds more than the price: price 40 with 100
				// held gives -60, which beats price 50 with 30 held (20).
				int resourcesNeededLeftOver = exchangeAmount - (int)GameState.Player.GetResourceValue(resource);
				if(resourcesNeededLeftOver < bestResourcesNeededLeftOver)
				{
					bestExchange = offer;
					bestResourcesNeededLeftOver = resourcesNeededLeftOver;
				}
				
			}
		}
		return bestExchange;
	}
	
	public List<CurrencyExchangeOffer> GetAvailableCurrencyExchanges(string resourceRequired, int resourceAmountRequired)
	{
		List<CurrencyExchangeOffer> exchangeOffers = new List<CurrencyExchangeOffer>();

		// Do not return quotes for negative or zero amounts
		if(resourceAmountRequired <= 0)
			return exchangeOffers;
		
		
		GameObject etemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(resourceRequired);
		ResourceComponent resourceComponent = etemplate.GetComponent<ResourceComponent>();		
		
		Dictionary<string, System.Object> table = CurrencyConversionTable;
			
		if(table.ContainsKey(resourceRequired))
		{
			// The table nests: wanted resource, then paying resource, then amount-string keys
			// mapped to prices.
			Dictionary<string, System.Object> table_for_currency = table[resourceRequired] as Dictionary<string, System.Object>;
			foreach(var currency_exchange_pair in table_for_currency)
			{
				CurrencyExchangeOffer currencyExchangeOffer = new CurrencyExchangeOffer();
				currencyExchangeOffer.CurrencyToBuy = resourceRequired;
				currencyExchangeOffer.CurrencyToBuyQuantity = resourceAmountRequired;
				currencyExchangeOffer.CurrencyToBuyWith = currency_exchange_pair.Key;
				
				Dictionary<string, System.Object> exchangeRateTable = currency_exchange_pair.Value as Dictionary<string, System.Object>;
				currencyExchangeOffer.CurrencyToBuyWithQuantity = computeExchangeRate(resourceAmountRequired, exchangeRateTable);
				
				exchangeOffers.Add(currencyExchangeOffer);
			}
		}
		else
		{
			GameLog.warn("Could not find " + resourceRequired + " to exchange for");
		}
		
		return exchangeOffers;
	}
	
	/// <summary>
	/// Prices an amount from a table keyed by amount strings. An exact key returns its price, and
	/// an amount below the first key returns the first price unscaled. An amount between two keys
	/// is interpolated, an amount past the last key scales by the last key's ratio, and an empty
	/// table gives 0.
	/// </summary>
	private int computeExchangeRate(int resourceAmountRequired, Dictionary<string, System.Object> exchangeRateTable)
	{	
		int resourceAmountRequestedForExchange = 0;
		
		double lower_limit = 0;
		double resourcesPaidForLowerLimit = 0;
		double upper_limit = 0;
		double resourcesPaidForUpperLimit = 0;
		
		if(exchangeRateTable.ContainsKey(resourceAmountRequired.ToString()))
		{
			resourceAmountRequestedForExchange = Convert.ToInt32(exchangeRateTable[resourceAmountRequired.ToString()]);
			return resourceAmountRequestedForExchange;
		}
		
		int i = 0;
		KeyValuePair<string, System.Object> previous_lower_limit_value_pair = new KeyValuePair<string, object>();
		// Entries are walked in enumeration order and the first key above the amount becomes the
		// upper bound, so the bounds are only right when keys appear in ascending order.
		foreach(var exchangeRatePair in exchangeRateTable)
		{
			int potentialMaxValue = Convert.ToInt32(exchangeRatePair.Key);
			if(potentialMaxValue > resourceAmountRequired)
			{
				if(i==0)
				{
					resourceAmountRequestedForExchange = Convert.ToInt32(exchangeRatePair.Value);
					return resourceAmountRequestedForExchange;
				}
				
				lower_limit = Convert.ToDouble(previous_lower_limit_value_pair.Key);
				resourcesPaidForLowerLimit = Convert.ToDouble(previous_lower_limit_value_pair.Value);
				
				upper_limit = Convert.ToDouble(exchangeRatePair.Key);
				resourcesPaidForUpperLimit = Convert.ToDouble(exchangeRatePair.Value);
				
				// With keys 10→5 and 100→40 and amount 55: dy is 90/35, 45 divided by it is 17.5,
				// plus 5 gives 22.5, floored to 22.
				double dyUpperLower = ((upper_limit - lower_limit) / (resourcesPaidForUpperLimit - resourcesPaidForLowerLimit));					
				double amountRequestedWithRate = (((resourceAmountRequired - lower_limit) / dyUpperLower) + resourcesPaidForLowerLimit);
				resourceAmountRequestedForExchange = (int)Mathf.Floor((float)amountRequestedWithRate);
				
				return resourceAmountRequestedForExchange;
			}
			
			previous_lower_limit_value_pair = exchangeRatePair;
			i++;
		}
		
		if(exchangeRateTable.Count > 0){
			// Linear extrapolation
			// y = kx; k = y / x;			
			upper_limit = Convert.ToDouble(previous_lower_limit_value_pair.Key);
			resourcesPaidForUpperLimit = Convert.ToDouble(previous_lower_limit_value_pair.Value);
			
			
			// With last entry 100→40, y_x is 2.5, so an amount of 200 costs 80; the price scales
			// from zero rather than from the last key.
			double y_x = upper_limit / resourcesPaidForUpperLimit;					
			double amountRequestedWithRate = (resourceAmountRequired / y_x);
			resourceAmountRequestedForExchange = (int)Mathf.Floor((float)amountRequestedWithRate);
			
			return resourceAmountRequestedForExchange;
		}
		
		resourceAmountRequestedForExchange = 0;
		return resourceAmountRequestedForExchange;
	}
}
