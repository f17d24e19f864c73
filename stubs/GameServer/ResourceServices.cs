// Stands in for the game's server: the resource calls (harvesting a producer, buying a refill or a missing amount, the
// cauldron's brews), computed from the player's wallet, the fixture's state and the game's templates (GameTemplates).
using System;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		/// <summary>
		/// HarvestTransaction: what the producer made since its last harvest (HarvestRate a second, up to its
		/// HarvestCapacity) goes to the wallet, up to the resource's capacity; the time of what did not fit stays
		/// on the producer, as HarvestInteraction keeps it.
		/// </summary>
		[Answers("HarvestService/Harvest")]
		private JsonObject Harvest(Call call)
		{
			string entityId = Protocol.Text(call.Args, "entityId");
			JsonObject fixture = (call.Map["Fixtures"] as JsonObject)?[entityId] as JsonObject;
			JsonObject harvest = fixture != null ? GameTemplates.Component(Protocol.Text(fixture, "Name"), "Harvest") : null;
			if (harvest == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No producer " + entityId, false);
			}
			JsonObject data = Child(Child(fixture, "PersistentData"), "Harvest");
			string resource = Protocol.Text(harvest, "HarvestResource");
			double rate = GameTemplates.Number(harvest, "HarvestRate");
			double now = call.Now / 1000d;
			double last = GameTemplates.Number(data, "LastHarvestTime", now);

			double value = Math.Floor(Math.Min(Math.Max(0, now - last) * rate, GameTemplates.Number(harvest, "HarvestCapacity")));
			double room = Capacity(call.Player, resource) - WalletValue(call.Player, resource);
			double newLast = now;
			if (value > room)
			{
				newLast -= (value - Math.Max(0, room)) / rate;
				value = Math.Max(0, room);
			}
			if (value > 0)
			{
				Child(call.Player, "Wallet")[resource] = WalletValue(call.Player, resource) + value;
				data["LastHarvestTime"] = newLast;
				TrackEvents(call, resource, value, "Harvest");
			}
			Console.WriteLine("harvest " + entityId + ": " + value + " " + resource);
			return new JsonObject();
		}

		/// <summary>
		/// ValidateResourceRefillPurchaseTransaction (a refill bought in the shop's resources shelf): the refill's
		/// RefillAmount share of the refilled resource's capacity goes to the wallet, up to that capacity, for its
		/// premium price (the resource's PremiumConversionRate a unit, rounded up), as ShopManager.PurchaseResourceRefill
		/// does; "success" when it was paid.
		/// </summary>
		[Answers("ShopService/VerifyResourceRefillPurchase")]
		private JsonObject VerifyResourceRefillPurchase(Call call)
		{
			string entityId = Protocol.Text(call.Args, "entityId");
			JsonObject refill = GameTemplates.Component(entityId, "Resource");
			string resource = Protocol.Text(refill, "RefillResource");
			if (resource == "")
			{
				return Error(ERROR_OPERATION_FAILED, "No refill " + entityId, false);
			}
			double amount = Math.Floor(Capacity(call.Player, resource) * GameTemplates.Number(refill, "RefillAmount", 1));
			double cost = Math.Ceiling(Math.Abs(GameTemplates.Number(GameTemplates.Component(resource, "Resource"), "PremiumConversionRate") * amount));
			double premium = WalletValue(call.Player, "e_resource_premium");
			if (premium < cost)
			{
				return Error(ERROR_OPERATION_FAILED, "Refill " + entityId + " costs " + cost + " premium, the player has " + premium, false);
			}
			JsonObject wallet = Child(call.Player, "Wallet");
			wallet["e_resource_premium"] = premium - cost;
			wallet[resource] = Math.Min(WalletValue(call.Player, resource) + amount, Capacity(call.Player, resource));
			Console.WriteLine("refill " + entityId + ": " + amount + " " + resource + " for " + cost + " premium");
			return new JsonObject { ["success"] = true };
		}

		/// <summary>
		/// ExchangeCurrencyTransaction (OutOfResourcePopupBehavior: the missing amount of a resource bought with premium):
		/// targetCurrencyAmount of targetCurrency for its premium price, as the popup charged it.
		/// </summary>
		[Answers("UserService/ExchangeCurrency")]
		private JsonObject ExchangeCurrency(Call call)
		{
			string resource = Protocol.Text(call.Args, "targetCurrency");
			double amount = GameTemplates.Number(call.Args, "targetCurrencyAmount");
			JsonObject component = GameTemplates.Component(resource, "Resource");
			if (component == null || amount <= 0)
			{
				return Error(ERROR_OPERATION_FAILED, "Nothing to exchange for " + resource, false);
			}
			double cost = Math.Ceiling(Math.Abs(GameTemplates.Number(component, "PremiumConversionRate") * amount));
			double premium = WalletValue(call.Player, "e_resource_premium");
			if (premium < cost || WalletValue(call.Player, resource) + amount > Capacity(call.Player, resource))
			{
				return Error(ERROR_OPERATION_FAILED, amount + " " + resource + " for " + cost + " premium refused", false);
			}
			JsonObject wallet = Child(call.Player, "Wallet");
			wallet["e_resource_premium"] = premium - cost;
			wallet[resource] = WalletValue(call.Player, resource) + amount;
			Console.WriteLine("exchange: " + amount + " " + resource + " for " + cost + " premium");
			return new JsonObject();
		}

		/// <summary>
		/// CurrencyExchangeTransaction (CurrencyExchangePopupBehaviour): targetCurrencyAmount of targetCurrency bought with
		/// currencyToPurchaseWith at the price of the game's e_master_currency_exchange_rates table.
		/// </summary>
		[Answers("UserService/ExchangeNonPremiumCurrency")]
		private JsonObject ExchangeNonPremiumCurrency(Call call)
		{
			string target = Protocol.Text(call.Args, "targetCurrency");
			string paying = Protocol.Text(call.Args, "currencyToPurchaseWith");
			double amount = GameTemplates.Number(call.Args, "targetCurrencyAmount");
			JsonObject table = (GameTemplates.Component("e_master_currency_exchange_rates", "MasterTuning")?["ExchangeRates"] as JsonObject)?[target] as JsonObject;
			JsonObject rates = table?[paying] as JsonObject;
			if (rates == null || amount <= 0)
			{
				return Error(ERROR_OPERATION_FAILED, "No exchange of " + paying + " for " + target, false);
			}
			double cost = ExchangePrice(rates, amount);
			if (WalletValue(call.Player, paying) < cost)
			{
				return Error(ERROR_OPERATION_FAILED, amount + " " + target + " cost " + cost + " " + paying + ", more than the player has", false);
			}
			JsonObject wallet = Child(call.Player, "Wallet");
			wallet[paying] = WalletValue(call.Player, paying) - cost;
			wallet[target] = Math.Min(WalletValue(call.Player, target) + amount, Capacity(call.Player, target));
			Console.WriteLine("exchange: " + amount + " " + target + " for " + cost + " " + paying);
			return new JsonObject();
		}

		/// <summary>
		/// The price of an amount in a table of {amount: price} breakpoints, as CurrencyExchangeManager computes it: a
		/// listed amount its price, below the first the first price, between two the line through them, past the last
		/// the last ratio (rounded down).
		/// </summary>
		public static double ExchangePrice(JsonObject rates, double amount)
		{
			double lastAmount = 0, lastPrice = 0;
			bool first = true;
			foreach (System.Collections.Generic.KeyValuePair<string, JsonNode> rate in rates)
			{
				double at = double.Parse(rate.Key, System.Globalization.CultureInfo.InvariantCulture);
				double price = GameTemplates.Number(rates, rate.Key);
				if (at == amount)
				{
					return price;
				}
				if (at > amount)
				{
					return first ? price : Math.Floor((amount - lastAmount) / ((at - lastAmount) / (price - lastPrice)) + lastPrice);
				}
				lastAmount = at;
				lastPrice = price;
				first = false;
			}
			return first ? 0 : Math.Floor(amount / (lastAmount / lastPrice));
		}

		/// <summary>
		/// CauldronStartTransaction: the recipe ("producing", a template whose Shop names its Purchase costs) is paid
		/// and brews from now on.
		/// </summary>
		[Answers("CauldronService/StartProcessing")]
		private JsonObject StartProcessing(Call call)
		{
			JsonObject cauldron = CauldronData(call);
			string producing = Protocol.Text(call.Args, "producing");
			JsonObject shop = GameTemplates.Component(producing, "Shop");
			if (cauldron == null || shop == null || Protocol.Text(cauldron, "CurrentlyProducing") != "")
			{
				return Error(ERROR_OPERATION_FAILED, "Cannot brew " + producing, false);
			}
			JsonArray costs = (shop["ShopRequirements"] as JsonObject)?["Purchase"] as JsonArray ?? new JsonArray();
			foreach (JsonNode cost in costs)
			{
				string resource = Protocol.Text(cost as JsonObject, "CounterName");
				if (WalletValue(call.Player, resource) < GameTemplates.Number(cost as JsonObject, "Value"))
				{
					return Error(ERROR_OPERATION_FAILED, "Too little " + resource + " to brew " + producing, false);
				}
			}
			foreach (JsonNode cost in costs)
			{
				string resource = Protocol.Text(cost as JsonObject, "CounterName");
				Child(call.Player, "Wallet")[resource] = WalletValue(call.Player, resource) - GameTemplates.Number(cost as JsonObject, "Value");
			}
			cauldron["CurrentlyProducing"] = producing;
			cauldron["ProductionStart"] = call.Now / 1000d;
			return new JsonObject();
		}

		/// <summary>
		/// CauldronClaimTransaction: a finished brew's OnClaim grants go to the wallet (up to each resource's capacity)
		/// and the cauldron is idle again.
		/// </summary>
		[Answers("CauldronService/ClaimProcessing")]
		private JsonObject ClaimProcessing(Call call)
		{
			JsonObject cauldron = CauldronData(call);
			string producing = cauldron != null ? Protocol.Text(cauldron, "CurrentlyProducing") : "";
			JsonObject shop = producing != "" ? GameTemplates.Component(producing, "Shop") : null;
			if (shop == null || GameTemplates.Number(cauldron, "ProductionStart") + GameTemplates.Number(shop, "ProcessTime") > call.Now / 1000d + 1)
			{
				return Error(ERROR_OPERATION_FAILED, "No finished brew", false);
			}
			JsonArray grants = GameTemplates.Component(producing, "Trigger")?["OnClaim"] as JsonArray ?? new JsonArray();
			foreach (JsonNode grant in grants)
			{
				if (Protocol.Text(grant as JsonObject, "ActionType") == "GrantResource")
				{
					string resource = Protocol.Text(grant as JsonObject, "ActionKey");
					double value = WalletValue(call.Player, resource) + GameTemplates.Number(grant as JsonObject, "ActionQuantity");
					Child(call.Player, "Wallet")[resource] = Math.Min(value, Capacity(call.Player, resource));
				}
			}
			cauldron["CurrentlyProducing"] = null;
			cauldron["ProductionStart"] = 0;
			return new JsonObject();
		}

		/// <summary>
		/// CauldronRushTransaction: the rest of the brew bought with premium, priced by the game's time table
		/// (e_master_gem_exchange_rates, free within e_master_tuning's FreeTimeSeconds) as the recipe's Rush requirement
		/// charges it; the brew is then done (CauldronData.RushProduction).
		/// </summary>
		[Answers("CauldronService/RushProcessing")]
		private JsonObject RushProcessing(Call call)
		{
			JsonObject cauldron = CauldronData(call);
			string producing = cauldron != null ? Protocol.Text(cauldron, "CurrentlyProducing") : "";
			JsonObject shop = producing != "" ? GameTemplates.Component(producing, "Shop") : null;
			if (shop == null)
			{
				return Error(ERROR_OPERATION_FAILED, "Nothing brewing to rush", false);
			}
			double remaining = Math.Floor(GameTemplates.Number(cauldron, "ProductionStart") + GameTemplates.Number(shop, "ProcessTime") - call.Now / 1000d);
			double cost = 0;
			if (remaining > GameTemplates.Number(GameTemplates.Component("e_master_tuning", "MasterTuning"), "FreeTimeSeconds"))
			{
				JsonObject rates = (GameTemplates.Component("e_master_gem_exchange_rates", "MasterTuning")?["ExchangeRates"] as JsonObject)?["e_resource_time_seconds"] as JsonObject;
				cost = rates != null ? ExchangePrice(rates, remaining) : 0;
			}
			double premium = WalletValue(call.Player, "e_resource_premium");
			if (premium < cost)
			{
				return Error(ERROR_OPERATION_FAILED, "The rush costs " + cost + " premium, the player has " + premium, false);
			}
			Child(call.Player, "Wallet")["e_resource_premium"] = premium - cost;
			cauldron["ProductionStart"] = 1;
			return new JsonObject();
		}

		/// <summary>CauldronCancelTransaction: the cauldron is idle again (CauldronInteraction.CancelProduction refunds nothing).</summary>
		[Answers("CauldronService/CancelProcessing")]
		private JsonObject CancelProcessing(Call call)
		{
			JsonObject cauldron = CauldronData(call);
			if (cauldron == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No cauldron " + Protocol.Text(call.Args, "entityId"), false);
			}
			cauldron["CurrentlyProducing"] = null;
			cauldron["ProductionStart"] = 0;
			return new JsonObject();
		}

		/// <summary>The Cauldron state of the fixture the call names (null when it is no cauldron).</summary>
		private static JsonObject CauldronData(Call call)
		{
			JsonObject fixture = (call.Map["Fixtures"] as JsonObject)?[Protocol.Text(call.Args, "entityId")] as JsonObject;
			if (fixture == null || GameTemplates.Component(Protocol.Text(fixture, "Name"), "Cauldron") == null)
			{
				return null;
			}
			return Child(Child(fixture, "PersistentData"), "Cauldron");
		}

		/// <summary>The player's amount of a wallet resource (its template's InitialValue until the wallet holds it).</summary>
		internal static double WalletValue(JsonObject player, string resource)
		{
			JsonObject wallet = player["Wallet"] as JsonObject;
			JsonObject component = GameTemplates.Component(resource, "Resource");
			double value = wallet != null && wallet[resource] != null ? GameTemplates.Number(wallet, resource) : GameTemplates.Number(component, "InitialValue");
			return component?["Regen"]?.GetValue<bool>() == true ? Regen(player, resource, component, value) : value;
		}

		/// <summary>
		/// A regenerating resource (energy, battle energy) as Player.CheckEnergyTick computes it: a point for each regen
		/// duration (its base seconds less the value of its RegenDurationEntityTemplate, within its min and max) since
		/// its ticker in the player's Tickers, up to RegenUpTo or its cap; the ticker moves on by the durations used, or
		/// to now when full.
		/// </summary>
		static double Regen(JsonObject player, string resource, JsonObject component, double value)
		{
			double now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			JsonObject tickers = Child(player, "Tickers");
			double max = GameTemplates.Number(component, "RegenUpTo", -1);
			if (max == -1)
			{
				max = Math.Min(GameTemplates.Number(component, "MaxQuantity", int.MaxValue), Capacity(player, resource));
			}
			if (value >= max)
			{
				tickers[resource] = now;
				return value;
			}
			double seconds = GameTemplates.Number(component, "RegenDurationSecondsBase") - WalletValue(player, Protocol.Text(component, "RegenDurationEntityTemplate"));
			double duration = Math.Min(Math.Max(seconds, GameTemplates.Number(component, "RegenDurationSecondsMin")), GameTemplates.Number(component, "RegenDurationSecondsMax", int.MaxValue)) * 1000;
			double ticker = GameTemplates.Number(tickers, resource);
			if (ticker <= 0)
			{
				tickers[resource] = ticker = now;
			}
			double points = duration > 0 ? Math.Min(Math.Floor((now - ticker) / duration), max - value) : 0;
			if (points > 0)
			{
				tickers[resource] = value + points >= max ? now : ticker + points * duration;
				Child(player, "Wallet")[resource] = value += points;
			}
			return value;
		}

		/// <summary>How much of the resource the player can hold: the value of its MaxQuantityResource (no limit without one).</summary>
		internal static double Capacity(JsonObject player, string resource)
		{
			string max = Protocol.Text(GameTemplates.Component(resource, "Resource"), "MaxQuantityResource");
			return max != "" ? WalletValue(player, max) : double.MaxValue;
		}

		internal static JsonObject Child(JsonObject parent, string name)
		{
			if (!(parent[name] is JsonObject))
			{
				parent[name] = new JsonObject();
			}
			return (JsonObject)parent[name];
		}
	}
}
