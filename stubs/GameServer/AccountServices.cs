// Stands in for the game's server: the account's own calls (screen name, the player's flags, the developer panel's reset, save account and
// assume identity, the rate-the-app reward), another player's town to visit and the live game settings the operator keeps in the data folder's livesettings.json
// (TransactionManager.loadLatestLiveGameSettings reads them from each batch answer; without that file the answers carry none).
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		/// <summary>The data folder's livesettings.json ({"RATE_APP_ENABLED": true, ...}), or null without it.</summary>
		internal JsonObject LiveSettings()
		{
			string file = System.IO.Path.Combine(m_Settings.DataDir, "livesettings.json");
			return System.IO.File.Exists(file) ? JsonNode.Parse(System.IO.File.ReadAllText(file)) as JsonObject : null;
		}

		/// <summary>
		/// RateAppRewardTransaction (the rate-the-app popup's incentive taken): MasterTuning's RateAppRewardAmount of gems
		/// to the inbox, once an account.
		/// </summary>
		[Answers("UserService/DoRateAppReward")]
		private JsonObject DoRateAppReward(Call call)
		{
			if (call.Account["RateAppRewarded"] != null)
			{
				return Error(ERROR_OPERATION_FAILED, "The rate-the-app reward was already granted", false);
			}
			call.Account["RateAppRewarded"] = call.Now;
			double amount = Templates.Number(Templates.Get("e_master_tuning")?["Components"]?["MasterTuning"]?["RateAppRewardAmount"]);
			AddMessage(call, null, "ResourceGrant", new JsonObject { ["Resource"] = "e_resource_premium", ["Quantity"] = amount.ToString(System.Globalization.CultureInfo.InvariantCulture) }, null, false);
			return new JsonObject();
		}

		/// <summary>SetFlagTransaction (Player.setFlag): the player's flag set to the amount, as InitUser hands it back.</summary>
		[Answers("UserService/SetFlag")]
		private JsonObject SetFlag(Call call)
		{
			Child(call.Player, "Flags")[Protocol.Text(call.Args, "flagName")] = call.Args["amount"]?.DeepClone();
			return new JsonObject();
		}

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
	
		/// <summary>
		/// AdminForgetDeviceTransaction (the developer panel's reset account): the server forgets the device, so the
		/// client's next start makes a new account from the new player's state. The old account is kept.
		/// </summary>
		[Answers("AdminService/ForgetDevice")]
		private JsonObject ForgetDevice(Call call)
		{
			string deviceId = Protocol.Text(call.Args, "deviceId");
			if (!m_Store.ForgetDevice(call.Account, deviceId))
			{
				return Error(ERROR_OPERATION_FAILED, "Device " + deviceId + " is not bound to this account", false);
			}
			return new JsonObject();
		}
	
		/// <summary>
		/// AdminSaveBlobTransaction (the developer panel's save account): this player's state is kept under the screen
		/// name given; "successful" is what the popup reads.
		/// </summary>
		[Answers("AdminService/SaveBlob")]
		private JsonObject SaveBlob(Call call)
		{
			return SaveBlob(call, false);
		}

		[Answers("AdminService/SavePVPBlob")]
		private JsonObject SavePvpBlob(Call call)
		{
			return SaveBlob(call, true);
		}

		private JsonObject SaveBlob(Call call, bool pvp)
		{
			m_Store.SaveBlob(Protocol.Text(call.Args, "screenName").Trim(), new JsonObject { ["player"] = call.Player.DeepClone(), ["map"] = call.Map.DeepClone() }, pvp);
			return new JsonObject { ["successful"] = true };
		}

		/// <summary>
		/// AdminAssumeIdentityTransaction (the developer panel's assume identity): the credentials of the account with
		/// that screen name, which the client logs in as; none (not found) when no account has it.
		/// </summary>
		[Answers("AdminService/AssumeIdentity")]
		private JsonObject AssumeIdentity(Call call)
		{
			JsonObject account = m_Store.FindAccountByScreenName(Protocol.Text(call.Args, "screenName").Trim());
			if (account == null)
			{
				return new JsonObject();
			}
			return new JsonObject { ["playerId"] = Protocol.Text(account, "PlatformUserId"), ["authHash"] = Protocol.Text(account, "AuthHash") };
		}

		/// <summary>
		/// ViewUserTransaction (a guild mate's or chat sender's Visit): the player's state and town as the server keeps
		/// them, read only; neither (the client goes back) for an account it does not know.
		/// </summary>
		[Answers("UserService/ViewUser")]
		private JsonObject ViewUser(Call call)
		{
			string userId = Protocol.Text(call.Args, "userToView");
			JsonObject state = m_Store.PlayerState(userId);
			if (state == null)
			{
				return new JsonObject();
			}
			JsonObject map = (JsonObject)state["map"].DeepClone();
			map["Sync"] = call.Now / 1000;
			return new JsonObject { ["player"] = state["player"].DeepClone(), ["map"] = map };
		}
	}
}
