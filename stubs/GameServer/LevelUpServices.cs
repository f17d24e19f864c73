// Stands in for the game's server: the account's level. Account XP the server grants (an inbox claim) that crosses
// a level also grants that level's rewards, as the client's level-up popup does (its e_level_up_NN template), so the
// wallet the client reads back at the next login holds them.
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		/// <summary>The XP each account level starts at (the game's e_level_account curve), level 1 first.</summary>
		private static readonly double[] AccountLevelXp = { 0, 100, 300, 600, 1000 };

		/// <summary>Each level's rewards (the OnStart grants of the game's e_level_up_NN templates).</summary>
		private static readonly Dictionary<int, (string Resource, int Quantity)[]> LevelUpRewards = new Dictionary<int, (string, int)[]>
		{
			[2] = new[] { ("e_resource_premium", 5), ("e_resource_coin", 500) }
		};

		private static int AccountLevel(double xp)
		{
			int level = 0;
			while (level < AccountLevelXp.Length && xp >= AccountLevelXp[level])
			{
				level++;
			}
			return level;
		}

		/// <summary>Adds account XP to the wallet, with the rewards of each level it crosses.</summary>
		internal static void GrantAccountXp(JsonObject player, double amount)
		{
			JsonNode before = (player["Wallet"] as JsonObject)?["e_resource_accountxp"];
			double xp = before != null ? double.Parse(before.ToJsonString(), CultureInfo.InvariantCulture) : 0;
			int levelBefore = AccountLevel(xp);
			AddToWallet(player, "e_resource_accountxp", amount);
			for (int level = levelBefore + 1; level <= AccountLevel(xp + amount); level++)
			{
				(string, int)[] rewards;
				if (LevelUpRewards.TryGetValue(level, out rewards))
				{
					foreach ((string resource, int quantity) in rewards)
					{
						AddToWallet(player, resource, quantity);
					}
				}
			}
		}
	}
}
