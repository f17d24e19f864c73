// Stands in for the game's server: a treasure chest kept in the player's inbox (a ResourceGrant of a chest template,
// whose claim the client plays as a chest opening), opened into its Loot as the shop's chests are.
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		/// <summary>
		/// ClaimTreasureChestInboxTransaction(messageId): the message taken and its chest (Args Resource) opened: one
		/// content of each Loot roll sent to the inbox, told as a shop purchase ("results", "resultsRaw").
		/// </summary>
		[Answers("UserService/ClaimTreasureChestInboxItem")]
		private JsonObject ClaimTreasureChestInboxItem(Call call)
		{
			JsonObject message = TakeMessage(call);
			string chest = Protocol.Text(message?["Args"] as JsonObject, "Resource");
			if (message == null || Templates.Component(chest, "Loot") == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No chest in inbox message " + Protocol.Text(call.Args, "messageId"), false);
			}
			JsonObject results = new JsonObject();
			JsonArray resultsRaw = new JsonArray();
			GrantLoot(call, chest, results, resultsRaw);
			System.Console.WriteLine("UserService/ClaimTreasureChestInboxItem: " + chest + " grants " + results.ToJsonString());
			return WithMessages(call, new JsonObject { ["success"] = true, ["results"] = results, ["resultsRaw"] = resultsRaw });
		}
	}
}
