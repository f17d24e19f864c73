/*
 * Sends UserService InitUser with the client version, flagged as the init transaction, and builds
 * client state from the reply. Completion sets PvP lock, DAU and daily bonus data, then loads the
 * Player and the player Map, the optional guild and chat, and last runs the login hooks,
 * OnStateLoaded and the MOTD check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InitUserTransaction : BaseTransaction {

	public InitUserTransaction (){
		Service = "UserService";
		Method = "InitUser";
		Args["clientVersion"] = GameConstants.APP_VERSION;
		IsInitTransaction = true;
		FlushImmediately = true;
	}
	
	/// <summary>
	/// Overridden to start with empty inbox lists and to take nothing from the reply's message
	/// wrapper.
	/// </summary>
	public override void processNewMessages(Dictionary<string, object> wrapper) {
		NewInboxItems = new List<InboxItem>();
		PrunedInboxItems = new List<string>();
	}

	public override void onComplete() {
		GameObject stateObj = new GameObject("GameState");
		GameObject playerObj = new GameObject("Player");

		// When pvpLocked is present, its lock time and locker name are read too; without it, PvP
		// is unlocked.
		if (ResultsRaw.ContainsKey("pvpLocked")) {
			ServiceLocator.PvpManager.PvpLocked = Convert.ToBoolean(ResultsRaw["pvpLocked"]);
			ServiceLocator.PvpManager.PvpLockTimestamp = Convert.ToInt32(ResultsRaw["pvpLockTime"]);
			ServiceLocator.PvpManager.PvpLockName = ResultsRaw["pvpLockedBy"] as string;
		} else {
			ServiceLocator.PvpManager.PvpLocked = false;
		}

		if (ResultsRaw.ContainsKey("newDAU")) {
			bool newDAU = Convert.ToBoolean(ResultsRaw["newDAU"]);
			// DAU is tracked and inventory reported only for a new DAU outside the editor.
			if (newDAU && !GameConstants.isEditor) {
				ServiceLocator.Stats.TrackDAU();
				ServiceLocator.InventoryReportingManager.Report();
			}
		}

		if (ResultsRaw.ContainsKey("currentDay") && ResultsRaw.ContainsKey("currentMonth") && ResultsRaw.ContainsKey("currentYear") ) {
			// The daily bonus is initialized only when all three date parts are present.
			ServiceLocator.DailyBonusManager.Init(Convert.ToInt32(ResultsRaw["currentDay"]), Convert.ToInt32(ResultsRaw["currentMonth"]), Convert.ToInt32(ResultsRaw["currentYear"]) );
		}

		if (ResultsRaw.ContainsKey("hasPlatformAuthed")) {
			ServiceLocator.PlatformGamingNetworkManager.HasPlatformAccount = Convert.ToBoolean(ResultsRaw["hasPlatformAuthed"]);
		}

		// The Player must exist before the guild, chat and login steps below, which all go through
		// GameState.Player.
		GameState.Player = playerObj.AddComponent<Player>();
		GameState.Player.loadFromServerData(ResultsRaw.GetSubtree("player"), true);
		// The line-ups the player last chose (RecordPreferred*Configuration), kept by the server, without reporting them back.
		Dictionary<string, object> attack = ResultsRaw.GetSubtree("player").GetSubtree("PreferredAttack");
		Dictionary<string, object> defense = ResultsRaw.GetSubtree("player").GetSubtree("PreferredDefense");
		if (attack != null) {
			ServiceLocator.PvpManager.SetPreferredAttackConfiguration(attack.GetStrings("leaders"), attack.GetStrings("troops"), false);
		}
		if (defense != null) {
			ServiceLocator.PvpManager.SetPreferredDefenseConfiguration(defense.GetStrings("leaders"), defense.GetStrings("troops"), false);
		}

		// GameState.Map and GameState.PlayerMap refer to the same new Map.
		GameState.Map = GameState.PlayerMap = new Map();
		GameState.Map.loadFromServerData(ResultsRaw.GetSubtree("map"), true);

		if (ResultsRaw.ContainsKey("guild")) {
			GameState.Player.Guild = new Guild();
			Dictionary<string, object> dummy = null;
			GameState.Player.Guild.loadFromServerData(ResultsRaw.GetSubtree("guild"), ResultsRaw.GetSubtree("roster"));
			// Records when guild members were last updated, in seconds of projected server time.
			ServiceLocator.Guilds.MembersUpdateTimestamp = ServiceLocator.time.projectedServerTimeInMilliseconds / 1000;
		}

		if (ResultsRaw.ContainsKey("chatConfig")) {
			GameState.Player.ChatConfiguration = new ChatConfiguration();
			GameState.Player.ChatConfiguration.loadFromServerData(ResultsRaw.GetSubtree("chatConfig"));
		} else {
			// Without chatConfig, the configuration is reset to null so that no earlier one stays
			// in place.
			GameState.Player.ChatConfiguration = null;
		}

		// Chat is initialized before stored messages are handed to it.
		ServiceLocator.Chat.init();

		if (ResultsRaw.ContainsKey("chatMessages")) {
			ServiceLocator.Chat.HandleRawMessages(ResultsRaw.GetSubtree("chatMessages"));
		}
	
		GameState.Player.LogState();
		
		GameState.Player.OnLogin();
		// The managers waiting for the player's state (events, PvP) take it up.
		if (GameState.OnStateLoaded != null) {
			GameState.OnStateLoaded();
		}
		ServiceLocator.MOTDManager.CheckForNewMOTDs();
		base.onComplete();
	}
}
