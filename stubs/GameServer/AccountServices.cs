// Stands in for the game's server: the account's own calls (screen name, rate-the-app reward).
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		/// <summary>
		/// SetScreenNameTransaction: a name another account holds is answered with screenNameExists (the popup says it
		/// is taken); otherwise it becomes the account's and the player's screen name.
		/// </summary>
		[Answers("UserService/SetScreenName")]
		private JsonObject SetScreenName(Call call)
		{
			string screenName = Protocol.Text(call.Args, "screenName").Trim();
			JsonObject holder = m_Store.FindAccountByScreenName(screenName);
			if (holder != null && holder != call.Account)
			{
				return new JsonObject { ["screenNameExists"] = true };
			}
			call.Account["ScreenName"] = screenName;
			call.Player["ScreenName"] = screenName;
			return new JsonObject { ["screenName"] = screenName };
		}
	}
}
