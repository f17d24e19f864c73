// Stands in for the game's server: the daily bonus. Today's reward of the player's schedule, claimed once until the
// next one is due: gems go to the wallet (the client adds them too), heroes and other rewards to the inbox.
using System.Globalization;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		/// <summary>The first days' bonuses (the "Default" schedule of the game's e_dailybonus_default template).</summary>
		private static readonly (string Key, int Quantity)[] DefaultDailyBonuses =
		{
			("e_resource_coin", 500), ("e_resource_food", 500), ("e_resource_upgradematerials", 200), ("e_resource_coin", 1000),
			("e_resource_food", 1000), ("e_resource_upgradematerials", 400), ("e_resource_premium", 10)
		};

		private static double Counter(JsonObject player, string name)
		{
			JsonNode value = (player["Counters"] as JsonObject)?[name];
			return value != null ? double.Parse(value.ToJsonString(), CultureInfo.InvariantCulture) : 0;
		}

		private static void SetCounter(JsonObject player, string name, double value)
		{
			if (!(player["Counters"] is JsonObject))
			{
				player["Counters"] = new JsonObject();
			}
			player["Counters"][name] = value;
		}

		/// <summary>
		/// DailyBonusTransaction: the bonus at daily_bonus_current_index, when daily_bonus_available; the counters move
		/// as DailyBonusManager.ClaimDailyBonus moves them on the client.
		/// </summary>
		[Answers("UserService/ClaimDailyBonus")]
		private JsonObject ClaimDailyBonus(Call call)
		{
			int index = (int)Counter(call.Player, "daily_bonus_current_index");
			if (Counter(call.Player, "daily_bonus_available") <= 0 || index >= DefaultDailyBonuses.Length)
			{
				return Error(ERROR_OPERATION_FAILED, "No daily bonus to claim", false);
			}
			// As the client moves it; a due time left in the past (a first bonus's 0) becomes the next UTC midnight.
			double next = Counter(call.Player, "daily_bonus_next_available");
			long nowSeconds = call.Now / 1000;
			if (nowSeconds >= next)
			{
				next += 86400;
			}
			if (nowSeconds >= next)
			{
				next = (nowSeconds / 86400 + 1) * 86400;
			}
			SetCounter(call.Player, "daily_bonus_next_available", next);
			SetCounter(call.Player, "daily_bonus_current_index", index + 1);
			SetCounter(call.Player, "daily_bonus_available", 0);

			(string key, int quantity) = DefaultDailyBonuses[index];
			if (key == "e_resource_premium")
			{
				AddToWallet(call.Player, key, quantity);
			}
			else
			{
				AddMessage(call, null, "ResourceGrant", new JsonObject { ["Resource"] = key, ["Quantity"] = quantity }, null, false);
			}
			return new JsonObject();
		}
	}
}
