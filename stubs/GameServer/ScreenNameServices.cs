// Stands in for the game's server: a player's screen name (UserService/SetScreenName), the name guild mates and chat see.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		/// <summary>
		/// SetScreenNameTransaction: the name is the player's unless another account has it ({"screenNameExists": true}).
		/// </summary>
		[Answers("UserService/SetScreenName")]
		private JsonObject SetScreenName(Call call)
		{
			string name = Protocol.Text(call.Args, "screenName").Trim();
			string playerId = Protocol.Text(call.Account, "PlatformUserId");
			foreach (KeyValuePair<string, JsonNode> account in m_Store.Accounts)
			{
				if (account.Key != playerId && string.Equals(Protocol.Text(account.Value as JsonObject, "ScreenName"), name, StringComparison.OrdinalIgnoreCase))
				{
					return new JsonObject { ["screenNameExists"] = true };
				}
			}
			call.Account["ScreenName"] = name;
			call.Player["ScreenName"] = name;
			return new JsonObject();
		}
	}
}
