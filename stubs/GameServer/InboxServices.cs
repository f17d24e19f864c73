// Stands in for the game's server: the player's inbox. Its messages are kept in the player's state ("inbox", each
// as InboxItem.LoadFromServerData reads it) and handed to the client beside the next answer ("NewMessages") once a
// session, since the InitUser answer hands out none; claims and cancels take them out and grant what they hold.
using System;
using System.Globalization;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		/// <summary>The call's player's kept inbox messages.</summary>
		private JsonArray Inbox(Call call)
		{
			JsonObject state = m_Store.PlayerState(Protocol.Text(call.Account, "PlatformUserId"));
			if (!(state["inbox"] is JsonArray))
			{
				state["inbox"] = new JsonArray();
			}
			return (JsonArray)state["inbox"];
		}

		/// <summary>The session a message was handed out in: the player's last login.</summary>
		private static string Session(Call call)
		{
			return Protocol.Text(call.Player, "LastLoginDate");
		}

		/// <summary>
		/// The answer with the kept messages this session's client has not had yet (NewMessages), marked as handed out.
		/// </summary>
		internal JsonObject WithMessages(Call call, JsonObject data)
		{
			JsonArray fresh = new JsonArray();
			foreach (JsonNode node in Inbox(call))
			{
				JsonObject message = (JsonObject)node;
				if (Protocol.Text(message, "HandedOut") != Session(call))
				{
					message["HandedOut"] = Session(call);
					JsonObject copy = (JsonObject)message.DeepClone();
					copy.Remove("HandedOut");
					fresh.Add(copy);
				}
			}
			if (fresh.Count > 0)
			{
				data["NewMessages"] = fresh;
			}
			return data;
		}

		/// <summary>A new kept message for the player; handedOut when the client already holds it.</summary>
		internal JsonObject AddMessage(Call call, string messageId, string type, JsonObject args, JsonObject hero, bool handedOut)
		{
			JsonObject message = new JsonObject
			{
				["MessageId"] = messageId ?? Guid.NewGuid().ToString("N"),
				["MessageType"] = type,
				["Priority"] = 1,
				["SentOn"] = call.Now / 1000,
				["Args"] = args ?? new JsonObject()
			};
			if (hero != null)
			{
				message["Hero"] = hero;
			}
			if (handedOut)
			{
				message["HandedOut"] = Session(call);
			}
			Inbox(call).Add(message);
			return message;
		}

		private JsonObject TakeMessage(Call call)
		{
			string messageId = Protocol.Text(call.Args, "messageId");
			JsonArray inbox = Inbox(call);
			foreach (JsonNode node in inbox)
			{
				if (Protocol.Text(node as JsonObject, "MessageId") == messageId)
				{
					inbox.Remove(node);
					return (JsonObject)node;
				}
			}
			return null;
		}

		internal static void AddToWallet(JsonObject player, string resource, double amount)
		{
			if (!(player["Wallet"] is JsonObject))
			{
				player["Wallet"] = new JsonObject();
			}
			JsonObject wallet = (JsonObject)player["Wallet"];
			double value = wallet[resource] != null ? double.Parse(wallet[resource].ToJsonString(), CultureInfo.InvariantCulture) : 0;
			wallet[resource] = value + amount;
		}

		internal static void AddHero(JsonObject player, JsonObject hero)
		{
			if (!(player["Heroes"] is JsonObject))
			{
				player["Heroes"] = new JsonObject();
			}
			((JsonObject)player["Heroes"])[Protocol.Text(hero, "InstanceId")] = hero.DeepClone();
		}

		/// <summary>
		/// ClaimInboxItemTransaction(messageId, the new items' ids): a resource grant's resource goes to the wallet, a
		/// hero grant's hero to the heroes; an event prize is split into the messages the client made of it, under the
		/// ids it sends (Hero, a resource's name, or name_i for each unit of a resource that does not stack).
		/// </summary>
		[Answers("UserService/ClaimInboxItem")]
		private JsonObject ClaimInboxItem(Call call)
		{
			JsonObject message = TakeMessage(call);
			if (message == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No inbox message " + Protocol.Text(call.Args, "messageId"), false);
			}
			JsonObject args = message["Args"] as JsonObject ?? new JsonObject();
			switch (Protocol.Text(message, "MessageType"))
			{
				case "ResourceGrant":
					double quantity = double.Parse(Protocol.Text(args, "Quantity"), CultureInfo.InvariantCulture);
					if (Protocol.Text(args, "Resource") == "e_resource_accountxp")
					{
						GrantAccountXp(call.Player, quantity);
					}
					else
					{
						AddToWallet(call.Player, Protocol.Text(args, "Resource"), quantity);
					}
					break;
				case "HeroGrant":
					AddHero(call.Player, (JsonObject)message["Hero"]);
					break;
				case "EventGrant":
					if (message["Hero"] is JsonObject hero && Protocol.Text(hero, "Name") != "" && call.Args["Hero"] != null)
					{
						AddMessage(call, Protocol.Text(call.Args, "Hero"), "HeroGrant", null, (JsonObject)hero.DeepClone(), true);
					}
					foreach (System.Collections.Generic.KeyValuePair<string, JsonNode> prize in args)
					{
						if (prize.Key == "EventTitle" || prize.Key == "EventRank" || prize.Key == "EventIcon")
						{
							continue;
						}
						if (call.Args[prize.Key] != null)
						{
							AddMessage(call, Protocol.Text(call.Args, prize.Key), "ResourceGrant", new JsonObject { ["Resource"] = prize.Key, ["Quantity"] = prize.Value?.DeepClone() }, null, true);
						}
						for (int i = 0; call.Args[prize.Key + "_" + i] != null; i++)
						{
							AddMessage(call, Protocol.Text(call.Args, prize.Key + "_" + i), "ResourceGrant", new JsonObject { ["Resource"] = prize.Key, ["Quantity"] = "1" }, null, true);
						}
					}
					break;
			}
			return new JsonObject();
		}

		/// <summary>
		/// CancelInboxItemTransaction(messageId): the message is dropped, its grant not taken; a hero's is sold, for what
		/// its template's OnSell grants (the client's InboxItem.CancelHero).
		/// </summary>
		[Answers("UserService/CancelInboxItem")]
		private JsonObject CancelInboxItem(Call call)
		{
			JsonObject message = TakeMessage(call);
			if (message == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No inbox message " + Protocol.Text(call.Args, "messageId"), false);
			}
			if (Protocol.Text(message, "MessageType") == "HeroGrant")
			{
				GrantOnSell(call, Protocol.Text(message["Hero"] as JsonObject, "Name"));
			}
			return new JsonObject();
		}

		/// <summary>
		/// The refills the server knows (the game's refill resource templates): the resource refilled, its capacity
		/// resource and that capacity's starting value when the wallet holds none, and the fraction of it one refill gives.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<string, (string Resource, string Capacity, double StartingCapacity, double Fraction)> Refills =
			new System.Collections.Generic.Dictionary<string, (string, string, double, double)>
			{
				["e_resource_food_refill"] = ("e_resource_food", "e_resource_food_capacity", 5000, 0.5)
			};

		/// <summary>
		/// ClaimResourceRefillInboxTransaction(messageId): the message is taken and its refill tops up the resource as the
		/// client does (ResourceComponent.GetRefillAmount, a gain stopping at the capacity).
		/// </summary>
		[Answers("UserService/ClaimResourceRefillInboxItem")]
		private JsonObject ClaimResourceRefillInboxItem(Call call)
		{
			JsonObject message = TakeMessage(call);
			if (message == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No inbox message " + Protocol.Text(call.Args, "messageId"), false);
			}
			(string resource, string capacityName, double startingCapacity, double fraction) refill;
			if (Refills.TryGetValue(Protocol.Text(message["Args"] as JsonObject, "Resource"), out refill))
			{
				JsonObject wallet = call.Player["Wallet"] as JsonObject ?? new JsonObject();
				double capacity = wallet[refill.capacityName] != null ? double.Parse(wallet[refill.capacityName].ToJsonString(), CultureInfo.InvariantCulture) : refill.startingCapacity;
				double value = wallet[refill.resource] != null ? double.Parse(wallet[refill.resource].ToJsonString(), CultureInfo.InvariantCulture) : 0;
				double gained = Math.Max(Math.Min(value + Math.Floor(capacity * refill.fraction), capacity), value);
				AddToWallet(call.Player, refill.resource, gained - value);
			}
			return new JsonObject();
		}
	}
}
