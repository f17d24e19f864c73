// Stands in for the game's server: the resource calls (harvesting a producer, buying a refill), computed from the player's
// wallet, the fixture's state and the game's templates (GameTemplates).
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

		/// <summary>The player's amount of a wallet resource (its template's InitialValue until the wallet holds it).</summary>
		internal static double WalletValue(JsonObject player, string resource)
		{
			JsonObject wallet = player["Wallet"] as JsonObject;
			if (wallet != null && wallet[resource] != null)
			{
				return GameTemplates.Number(wallet, resource);
			}
			return GameTemplates.Number(GameTemplates.Component(resource, "Resource"), "InitialValue");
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
