/*
 * Prices a resource requirement from a table rather than from Value. Only the premium counter gets
 * a cost, from the premium currency manager, and any other counter costs 0. Check prices by
 * ExtraData["timeRemaining"] when StringValue is e_resource_time_seconds and by Value otherwise,
 * while Delta, Process and the message always price by timeRemaining. Process spends the cost
 * through a negative grant and a Spend event.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class TabledConsumeResourceRequirement : Requirement {
	public static double Delta(Requirement req, Dictionary<string, object> ExtraData) {
		double currAmount = GameState.Player.GetResourceValue(req.CounterName);
		double reqAmount = 0;
		// Delta is cost minus held, so a non-premium counter gives minus the amount held.
		if (req.CounterName == "e_resource_premium") {
			reqAmount = ServiceLocator.PremiumCurrencyManager.GetGemCostForResource(req.StringValue, (int)ExtraData["timeRemaining"], false, false);
		}
		return reqAmount - currAmount;
	}

	public static bool Check(Requirement req, Dictionary<string, object> ExtraData) {
		bool retVal = false;
		
		double currAmount = GameState.Player.GetResourceValue(req.CounterName);
		double reqAmount = 0;
		if (req.CounterName == "e_resource_premium") {
			if (req.StringValue == "e_resource_time_seconds") {
				// check req by time
				reqAmount = Convert.ToDouble(ServiceLocator.PremiumCurrencyManager.GetGemCostForResource(req.StringValue, (int)ExtraData["timeRemaining"], false, false));
			} else {
				// check req by value
				reqAmount = Convert.ToDouble(ServiceLocator.PremiumCurrencyManager.GetGemCostForResource(req.StringValue, (int)req.Value, false, false));
			}
		}
		
		// For a non-premium counter reqAmount stays 0, so the held amount is compared against
		// zero.
		switch (req.CheckType) {
			case ">":
				retVal = (currAmount > reqAmount);
				break;
			case "<":
				retVal = (currAmount < reqAmount);
				break;
			case CHECK_TYPE_EQ:
				retVal = (currAmount == reqAmount);
				break;
			case CHECK_TYPE_GTE:
				retVal = (currAmount >= reqAmount);
				break;
			case CHECK_TYPE_LTE:
				retVal = (currAmount <= reqAmount);
				break;
		}
		return retVal;
	}

	public static void Process(Requirement req, Dictionary<string, object> ExtraData) {
		double reqAmount = 0;
		if(req.CounterName == "e_resource_premium") {
			reqAmount = ServiceLocator.PremiumCurrencyManager.GetGemCostForResource(req.StringValue, (int)ExtraData["timeRemaining"], false, false);
		}
		// A zero cost still makes the grant and the tracking call, each with an amount of zero.
		GameState.Player.GrantResource(req.CounterName, (reqAmount * -1)); 
		ServiceLocator.EventManager.Track(req.CounterName, (int)(reqAmount * -1), "Spend");
	}

	public static string GetLocalizedString(Requirement req, Dictionary<string, object> ExtraData) {
		double reqAmount = 0;
		if(req.CounterName == "e_resource_premium") {
			reqAmount = ServiceLocator.PremiumCurrencyManager.GetGemCostForResource(req.StringValue, (int)ExtraData["timeRemaining"], false, false);
		}
		// The cost is truncated to int for display.
		return JB.LocWithParams("requirement_resources", Hash.Create("resource", GameObjectExtensions.FormatResourceAmount(req.CounterName, Convert.ToInt32(reqAmount))));
	}
}
