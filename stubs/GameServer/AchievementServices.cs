// Stands in for the game's server: achievements. A claimed achievement is kept on the player (ClaimedAchievements,
// which the client reads back at login) and its reward sent to the player's inbox.
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		/// <summary>Each achievement's reward: the server's table, by the game's achievement template names.</summary>
		private static readonly System.Collections.Generic.Dictionary<string, (string Resource, int Quantity)> AchievementRewards =
			new System.Collections.Generic.Dictionary<string, (string, int)>
			{
				["e_achievement_stronghold_01"] = ("e_resource_premium", 20)
			};

		/// <summary>
		/// ClaimAchievementTransaction(achievementId), queued by the client once the achievement's counter meets its task:
		/// kept as claimed, once; its reward goes to the inbox.
		/// </summary>
		[Answers("UserService/ClaimAchievement")]
		private JsonObject ClaimAchievement(Call call)
		{
			string id = Protocol.Text(call.Args, "achievementId");
			if (!AchievementRewards.ContainsKey(id))
			{
				return Error(ERROR_OPERATION_FAILED, "No achievement " + id, false);
			}
			if (!(call.Player["ClaimedAchievements"] is JsonArray))
			{
				call.Player["ClaimedAchievements"] = new JsonArray();
			}
			JsonArray claimed = (JsonArray)call.Player["ClaimedAchievements"];
			foreach (JsonNode node in claimed)
			{
				if (node?.GetValue<string>() == id)
				{
					return Error(ERROR_OPERATION_FAILED, "Achievement " + id + " already claimed", false);
				}
			}
			claimed.Add(id);
			(string resource, int quantity) = AchievementRewards[id];
			AddMessage(call, null, "ResourceGrant", new JsonObject { ["Resource"] = resource, ["Quantity"] = quantity }, null, false);
			return new JsonObject();
		}
	}
}
