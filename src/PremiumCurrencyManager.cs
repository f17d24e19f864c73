/*
 * Converts a required amount of some resource into a gem price. The gem and discount exchange
 * tables are loaded once from tuning JSON in the constructor. GetGemCostForResource picks a route:
 * free short timers, a resource's own conversion rate, or a table lookup. A table lookup goes
 * through computeExchangeRate, which interpolates between price points.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PremiumCurrencyManager {

	private Dictionary<string, object> m_gemExchangeTable;
	private Dictionary<string, object> m_discountExchangeTable;

	public PremiumCurrencyManager() {
		GameObject exchangeGameObject = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_master_gem_exchange_rates", false);
		string raw = exchangeGameObject.GetComponent<MasterTuningComponent>().RawTuning;
		m_gemExchangeTable = MiniJSON.Json.Deserialize(raw) as Dictionary<string, object>;
		m_gemExchangeTable = m_gemExchangeTable;

		GameObject discountGameObject = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_discount_gem_exchange_rates", false);
		string raw2 = discountGameObject.GetComponent<MasterTuningComponent>().RawTuning;
		m_discountExchangeTable = MiniJSON.Json.Deserialize(raw2) as Dictionary<string, object>;
		m_discountExchangeTable = m_discountExchangeTable;
	}

    //Goes through discount logic for getting gems
    public int GetGemCostForResource(string resourceRequired, int resourceAmountRequired, bool discountedRate = false, bool preventFree = false) {
        int gemCost = 0;

        // Zero or negative amounts cost nothing and skip the event-resource substitution.
        if (resourceAmountRequired <= 0) {
            gemCost = 0;
            return gemCost;
        }

        resourceRequired = ServiceLocator.EventManager.ReplaceEventResource(resourceRequired);

        // Time in seconds is free up to FreeTimeSeconds unless preventFree is set. Past that, or
        // with preventFree, it always goes to the exchange table, because it has no resource
        // template.
        if (resourceRequired == "e_resource_time_seconds") {
            if (!preventFree) {
                if (resourceAmountRequired <= MasterTuningComponent.Instance.FreeTimeSeconds) {
                    return 0;
                }
            }
             
        }

        //if it is resource, check if it has it own conversion rate
        if (resourceRequired != "e_resource_time_seconds") {
            GameObject resourceEntityGameobject = ServiceLocator.EntityTemplates.getEntityTemplateByName(resourceRequired, false);
            ResourceComponent resourceComponentForResoruceDefinition = resourceEntityGameobject.GetComponent<ResourceComponent>();
            if (!resourceComponentForResoruceDefinition.TabledConversionRate) {
                // Untabled resources cost their conversion rate times the amount, made positive
                // and rounded up. A rate of 0.5 for 3 units gives 1.5, which becomes 2 gems.
                gemCost = Mathf.CeilToInt(Mathf.Abs((float)resourceComponentForResoruceDefinition.getPremiumConversionRate() * resourceAmountRequired));
                return gemCost;
            }
        }

        //use table for everything else
        Dictionary<string, object> exchangeTable = discountedRate ? m_discountExchangeTable : m_gemExchangeTable;
        if (exchangeTable.ContainsKey(resourceRequired)) {
            Dictionary<string, object> rateEntry = null;
            // A list value holds alternative rate tables. The first entry with "Enabled"
            // requirements that pass supplies its ConvertTable. An entry without Enabled
            // requirements is never picked, and if none passes the cost stays 0.
            if (exchangeTable[resourceRequired] is List<object>) {
                List<object> entries = exchangeTable[resourceRequired] as List<object>;
                for (int i = 0; i < entries.Count; i++) {
                    Dictionary<string, object> entry = entries[i] as Dictionary<string, object>;
                    // build requirements object
                    RequirementCollection requirements = new RequirementCollection();
                    if (entry.ContainsKey("Requirements")) {
                        requirements.Initialize(entry["Requirements"] as Dictionary<string, object>);
                    }
                    // pass only if Enabled requirements are present and evaluate to true
                    if (requirements.HasRequirements("Enabled") && requirements.Check("Enabled").Success) {
                        rateEntry = DictionaryExtensions.GetSubtree(entry, "ConvertTable");
                        break;
                    }
                }
            } else {
                rateEntry = exchangeTable.GetSubtree(resourceRequired);
            }
            if (rateEntry != null) {
                gemCost = computeExchangeRate(resourceAmountRequired, rateEntry);
            }
        } else {
            // A resource missing from the table asserts and yields 0 gems.
            GameLog.assert(false, "PremiumCurrencyManager::GetGemCostForCurrency() : invalid currencyRequired : " + resourceRequired);
        }
        return gemCost;
    }

    /// <summary>
    /// Turns an amount into gems from a table that maps amount strings to gem counts. The walk
    /// treats entries as visited in ascending amount order. An exact key returns its value
    /// directly.
    /// </summary>
    int computeExchangeRate(int resourceAmountRequired, Dictionary<string, object> exchangeRateTable) {
        int gemCost = 0;
        double prevCurrency = 0, prevGems = 0;
        double nextCurrency = 0, nextGems = 0;

        if (exchangeRateTable.ContainsKey(resourceAmountRequired.ToString())) {
            gemCost = Convert.ToInt32(exchangeRateTable[resourceAmountRequired.ToString()]);
            return gemCost;
        }

        int counter = 0;
        KeyValuePair<string, object> prevPair = new KeyValuePair<string, object>();
        foreach (KeyValuePair<string, object> pair in exchangeRateTable) {
            int key = Convert.ToInt32(pair.Key);
            if (key > resourceAmountRequired) {
                // An amount below the first key costs that key's gems: with a table of 100→10, 50
                // units cost 10.
                if (counter == 0) {
                    gemCost = Convert.ToInt32(pair.Value);
                    return gemCost;
                }
                prevCurrency = Convert.ToDouble(prevPair.Key);
                prevGems = Convert.ToDouble(prevPair.Value);
                nextCurrency = Convert.ToDouble(pair.Key);
                nextGems = Convert.ToDouble(pair.Value);
                // Linear interpolation between the surrounding points. With 100→10 and 200→30, 150
                // units give (150-100)/((200-100)/(30-10)) + 10 = 50/5 + 10 = 20, floored to 20.
                double tempGemCost = (resourceAmountRequired - prevCurrency)/((nextCurrency - prevCurrency) / (nextGems - prevGems)) + prevGems;
                gemCost = (int)Mathf.Floor((float)tempGemCost);
                return gemCost;
            }
            prevPair = pair;
            counter ++;
        }

        // Past the last key the price scales by that key's rate. With a last point of 200→30, 300
        // units give 300/(200/30) = 45. An empty table costs 0.
        if (exchangeRateTable.Count > 0) {
            nextCurrency = Convert.ToDouble(prevPair.Key);
            nextGems = Convert.ToDouble(prevPair.Value);
            double tempGemCost = resourceAmountRequired / (nextCurrency / nextGems);
            gemCost = (int)Mathf.Floor((float)tempGemCost);
            return gemCost;
        }
        gemCost = 0;
        return gemCost;
    }
}
