/*
 * Runs the local player's attack sessions against other players (PVP), scripted encounters (PVE)
 * and replays, and staffs the player's own base defense. A PVP attack starts when FindPvpOpponent
 * or RevengePlayer queues a matchmaking transaction; its callback, HandleOpponentData, turns the
 * response into player and map dictionaries for SetupPvpScene, which loads the opponent and shows
 * the combat scene, and StartCombat(int, int, string, bool) then charges food and queues the
 * server start. A PVE attack goes from LoadCombatFromAutoConfig to StartCombat(string, ...), which
 * builds everything from the encounter template. FinishCombat hands off to HandleFinishCombat for
 * rewards and popups, and ExitCombat clears the session. IsCombatRunning gates finishing and
 * exiting, and a null CombatEntityTemplateId marks a session as PVP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PvpManager
{
	public const string PVP_TEAM_ANY = "PvP";
	public const string PVP_TEAM_ATTACK = "AttackPvP";
	public const string PVP_TEAM_DEFEND = "DefendPvP";

	public string OverrideOpponentId;
	public List<string> PreferredLeaders = new List<string>();
	public List<string> PreferredTroops = new List<string>();
	/// <summary>
	/// Read by SyncDefense as the first picks for the defense slots, ahead of the automatic fill.
	/// </summary>
	public List<string> PreferredDefenseLeaders = new List<string>();
	public List<string> PreferredDefenseTroops = new List<string>();

	/// <summary>
	/// Key into GameState.Map.Fixtures of the first fixture whose template's DefensiveComponent has
	/// MasterDefense set. OnUserIdentified, IsFullyDefending and SyncDefense each rescan for it. A
	/// scan that finds nothing leaves the earlier value in place.
	/// </summary>
	protected string masterDefenseId;

	/// <summary>
	/// Rank of the first entry in lbNeighbor, as passed to SetLbNeighbors; PlayerRank counts upward
	/// from it.
	/// </summary>
	protected int topNeighborRank = 0;

	protected List<PlayerSocial> lbTop = new List<PlayerSocial>();
	protected List<PlayerSocial> lbNeighbor = new List<PlayerSocial>();
	/// <summary>
	/// Returns the stored list itself, not a copy. SetLbTop and SetLbNeighbors build new lists, so
	/// a reference taken earlier keeps the old entries.
	/// </summary>
	public List<PlayerSocial> LeaderboardTop
	{
		get { return lbTop; }
	}
	public List<PlayerSocial> LeaderboardNeighbors
	{
		get { return lbNeighbor; }
	}
	public int TopNeighborRank
	{
		get { return topNeighborRank; }
	}
	/// <summary>
	/// Counts up from topNeighborRank along the trophy-sorted neighbor list until it finds the
	/// signed-in user. Example: topNeighborRank 40 with the user in the third entry gives 42.
	/// Returns -1 when the list is empty or the user is not in it.
	/// </summary>
	public int PlayerRank
	{
		get
		{
			if (lbNeighbor == null || lbNeighbor.Count == 0)
			{
				return -1;
			}
			int curRank = topNeighborRank;
			foreach (var currentScore in lbNeighbor)
			{
				if (currentScore.PlayerId == GameState.Authentication.PlatformUserId)
				{
					return curRank;
				}
				curRank += 1;
			}

			return -1;
		}
	}

	#region PVP Management
	public bool AwaitingPVEConfigurationData = false;

	/// <summary>
	/// Compared with Time.realtimeSinceStartup in NeedToLoadLeaderboard; 0 means the board has
	/// never been loaded.
	/// </summary>
	public float LastLeaderBoardLoadedTime = 0.0f;
	public bool LeaderboardDirty = false;
	/// <summary>
	/// Set by every path that starts a combat and cleared by DoExitCombat. FinishCombat and
	/// DoExitCombat return at once while it is false, so a second call does nothing.
	/// </summary>
	public bool IsCombatRunning = false;

	public bool PvpLocked = false;
	public bool IsReplay = false;
	public bool IsRevenge = false;
	/// <summary>
	/// Set from the matchmaking response or the replay's counters. Outside replays, SetupPvpScene
	/// swaps in an empty opponent map when this is set.
	/// </summary>
	public bool IsStripped = false;
	/// <summary>
	/// Copy of IsRevenge taken by the PVP StartCombat just before IsRevenge is cleared, so the
	/// revenge status stays readable after the start.
	/// </summary>
	public bool WasRevenge = false;

	public int PvpLockTimestamp = 0;
	public string PvpLockName = string.Empty;

	public PvpBattleResult RevengeTarget = null;
	public PvpBattleLog CombatLog;
	public Map OpponentMap = null;
	public Player OpponentPlayer = null;
	/// <summary>
	/// Unit counts sent with the PVP start transaction. The PVE paths key it by unit template name;
	/// the replay path keys it by the replay's unit key, so each count there is 1.
	/// </summary>
	public Dictionary<string, int> AttackUnits = null;
	/// <summary>
	/// Attacking unit data keyed by entity id. ConsumeAttackUnits uses these keys to take the units
	/// out of war college storage.
	/// </summary>
	public Dictionary<string, EntityPersistentData> AttackUnitData = null;
	/// <summary>
	/// Template of the running PVE encounter. While it is null IsPvp is true, so PVP paths rely on
	/// DoExitCombat having cleared it.
	/// </summary>
	public string CombatEntityTemplateId = null;
	public bool IsVictorious = false;
	public bool AreUnitsFullyStaffed = false;
	public int TotalDefenderCoins = 0;
	/// <summary>
	/// After SetupPvpScene, TrophiesOnLose holds a negative or zero delta, limited by the
	/// attacker's current trophies.
	/// </summary>
	public int TrophiesOnWin = 0;
	public int TrophiesOnLose = 0;
	public int OpponentTrophies = 0;
	public int TotalDefenderMats = 0;

	public int DefenderTroopCapacity = 0;
	public int DefenderLeaderCapacity = 0;
	public int AttackerPower = 0;
	public string DefenderName;
	public int DefenderPower = 0;

	/// <summary>
	/// Reset to the full totals whenever a combat is set up.
	/// </summary>
	public int TotalDefenderCoinsRemaining = 0;
	public int TotalDefenderMatsRemaining = 0;

	public List<string> TroopIds;
	public List<string> LeaderIds;
	public string GuildLeader;
	public string OpponentId;
	public string ReplayId = string.Empty;

	/// <summary>
	/// Set by the PVE StartCombat to its heroIds argument, which can be null. When it is not null,
	/// this is the same list object as TroopIds, so the leader moves made there also change this
	/// list.
	/// </summary>
	public List<string> startingHeroIds = new List<string>();
	public Dictionary<string, int> ExtraPVPLoot = new Dictionary<string, int>();
	public Dictionary<string, int> ExtraPVELoot = new Dictionary<string, int>();

	/// <summary>
	/// Set to 2 by the initial charge and raised by each find-next charge up to a ceiling of 10;
	/// reported in the attack_start stat.
	/// </summary>
	public int FindAttempts = 0;

	/// <summary>
	/// Written only by ChargePlayerForInitialFind.
	/// </summary>
	protected int CurrentPlayerPower;
	protected int NumFailAttempts = 0;

	/// <summary>
	/// Subscribes to the state-loaded event. Each call adds another handler, so calling Init twice
	/// makes OnUserIdentified run twice per load.
	/// </summary>
	public void Init()
	{
		GameState.OnStateLoaded += OnUserIdentified;
	}

	/// <summary>
	/// Requests the leaderboard only for a user with a non-empty screen name who has registered for
	/// PVP, then caches the master defense fixture. The first match in the dictionary's enumeration
	/// order wins.
	/// </summary>
	public void OnUserIdentified()
	{
		if (GameState.Authentication.ScreenName != null && GameState.Authentication.ScreenName != string.Empty)
		{
			if (GameState.Player.HasRegisteredForPVP)
			{
				GetPvpLeaderboard();
			}
		}
		foreach (KeyValuePair<string, EntityPersistentData> kvp in GameState.Map.Fixtures)
		{
			var template = ServiceLocator.EntityTemplates.getEntityTemplateByName(kvp.Value.EntityTemplateId);
			if (kvp.Value.Defensive != null && template != null && template.GetComponent<DefensiveComponent>().MasterDefense)
			{
				masterDefenseId = kvp.Key;
				break;
			}
		}
	}

	/// <summary>
	/// Keeps the caller's list objects, so later changes the caller makes to them show up here.
	/// Pass report as false to set the lists without queueing a server record.
	/// </summary>
	public void SetPreferredAttackConfiguration(List<string> leaders, List<string> troops, bool report = true)
	{
		PreferredLeaders = leaders;
		PreferredTroops = troops;
		if (report)
		{
			RecordPreferredAttackConfiguration rt = new RecordPreferredAttackConfiguration(leaders, troops);
			rt.queue();
		}
	}

	public void SetPreferredDefenseConfiguration(List<string> leaders, List<string> troops, bool report = true)
	{
		PreferredDefenseLeaders = leaders;
		PreferredDefenseTroops = troops;
		if (report)
		{
			RecordPreferredDefenseConfiguration rt = new RecordPreferredDefenseConfiguration(leaders, troops);
			rt.queue();
		}
	}

	/// <summary>
	/// Only queues the request; nothing in this method updates the leaderboard lists.
	/// </summary>
	public void GetPvpLeaderboard()
	{
		var transaction = new ROGetPvpLeaderboardTransaction();
		transaction.queue();
	}

	public void RegisterForPvp()
	{
		GameState.Player.SetCounterValue("registered_for_pvp", 1);
		GetPvpLeaderboard();
	}

	/// <summary>
	/// Replaces the neighbor list and skips entries loaded as Fabricated. Entries that are not
	/// dictionaries reach loadFromServerData as null through the as cast.
	/// </summary>
	public void SetLbNeighbors(int rank, List<object> neighbors)
	{
		lbNeighbor = new List<PlayerSocial>();
		topNeighborRank = rank;
		foreach (object o in neighbors)
		{
			PlayerSocial dataEntry = new PlayerSocial();
			dataEntry.loadFromServerData(o as Dictionary<string, object>);
			if (!dataEntry.Fabricated)
			{
				lbNeighbor.Add(dataEntry);
			}
		}

		// Sorts by trophies, highest first. List.Sort is not stable, so players with equal
		// trophies can come out in any order, and PlayerRank counts positions after this sort.
		lbNeighbor.Sort(delegate(PlayerSocial x, PlayerSocial y) {
			if (x.Trophies > y.Trophies) return -1;
			else if (x.Trophies < y.Trophies) return 1;
			return 0;
		});
	}

	/// <summary>
	/// Same load, filter and sort as SetLbNeighbors, but with no rank offset.
	/// </summary>
	public void SetLbTop(List<object> top)
	{
		lbTop = new List<PlayerSocial>();
		foreach (object o in top)
		{
			PlayerSocial dataEntry = new PlayerSocial();
			dataEntry.loadFromServerData(o as Dictionary<string, object>);
			if (!dataEntry.Fabricated)
			{
				lbTop.Add(dataEntry);
			}
		}

		lbTop.Sort(delegate(PlayerSocial x, PlayerSocial y) {
			if (x.Trophies > y.Trophies) return -1;
			else if (x.Trophies < y.Trophies) return 1;
			return 0;
		});
	}

	public bool NeedToLoadLeaderboard
	{
		get
		{
			// True when the board is marked dirty, was never loaded, or is more than 300 seconds
			// old. Example: loaded at 100 s and checked at 450 s gives 350 > 300, so it reloads.
			return LeaderboardDirty || LastLeaderBoardLoadedTime == 0.0f || Time.realtimeSinceStartup - LastLeaderBoardLoadedTime > 300.0f;
		}
	}

	public bool AreHeroesFullyStaffed
	{
		get
		{
			// Compares the selected troops plus leaders with ArmyMax plus LeaderMax, counting a
			// null list as zero. Example: 5 troops and 1 leader against 5 + 1 gives true.
			int numHeroes = 0;
			if (TroopIds != null)
			{
				numHeroes += TroopIds.Count;
			}
			if (LeaderIds != null)
			{
				numHeroes += LeaderIds.Count;
			}
			var heroMax = (int)GameState.Player.GetCounterValue("ArmyMax") + (int)GameState.Player.GetCounterValue("LeaderMax");
			return (numHeroes >= heroMax);
		}
	}

	public bool IsPvp
	{
		get { return CombatEntityTemplateId == null; }
	}


	/// <summary>
	/// Runs a new search with the troops, leaders and guild leader stored by the last
	/// FindPvpOpponent, but only while a combat session is running.
	/// </summary>
	public void FindNewOpponent(BaseTransaction bt = null)
	{
		NumFailAttempts = 0;
		if (IsCombatRunning)
		{
			FindPvpOpponent(TroopIds, LeaderIds, GuildLeader, AreUnitsFullyStaffed);
		}
	}

	/// <summary>
	/// Deducts the find cost for the current GuildhallLevel and tracks it under both FindOpponent
	/// and Spend. FindAttempts is set to 1 and then raised, so it ends at 2.
	/// </summary>
	public void ChargePlayerForInitialFind( int power )
	{
		FindAttempts = 1;
		int level = (int)GameState.Player.Counters["GuildhallLevel"];
		int cost = ServiceLocator.GameTuningManager.GetFindOpponentCost(level);
		GameState.Player.GrantResource("e_resource_coin", cost * -1);
		ServiceLocator.EventManager.Track("e_resource_coin", cost * -1, "FindOpponent");
		ServiceLocator.EventManager.Track("e_resource_coin", cost * -1, "Spend");

		CurrentPlayerPower = power;
		FindAttempts++;
	}

	/// <summary>
	/// Same charge as the initial find. FindAttempts stops at 10: 9 becomes 10, and 10 stays 10.
	/// HandleOpponentData calls this for each successful matchmaking response.
	/// </summary>
	public void ChargePlayerForFindNext()
	{
		int level = (int)GameState.Player.Counters["GuildhallLevel"];
		int cost = ServiceLocator.GameTuningManager.GetFindOpponentCost(level);
		GameState.Player.GrantResource("e_resource_coin", cost * -1);
		ServiceLocator.EventManager.Track("e_resource_coin", cost * -1, "FindOpponent");
		ServiceLocator.EventManager.Track("e_resource_coin", cost * -1, "Spend");

		if (FindAttempts < 10)
		{
			FindAttempts++;
		}
	}

	/// <summary>
	/// Stores the selection so FindNewOpponent can repeat the search. Passes no opponent id, unlike
	/// RevengePlayer, which passes the attacker's id.
	/// </summary>
	public void FindPvpOpponent(List<string> heroIds, List<string> leaderIds, string guildLeaderId, bool AreUnitsFullyStaffed, bool isFirst = false)
	{
		IsCombatRunning = true;
		this.AreUnitsFullyStaffed = AreUnitsFullyStaffed;

		TroopIds = heroIds;
		LeaderIds = leaderIds;
		GuildLeader = guildLeaderId;
		MatchmakingInspectTransaction rt = new MatchmakingInspectTransaction(null, isFirst);
		rt.SuccessCallback = HandleOpponentData;
		rt.queue();
	}

	/// <summary>
	/// Ignores transactions of any other type. The presence of inspectMessage marks a failed match;
	/// otherwise the response is split into an opponent player dictionary, a map dictionary and a
	/// resource dictionary for SetupPvpScene.
	/// </summary>
	public void HandleOpponentData(BaseTransaction rt)
	{
		MatchmakingInspectTransaction request = rt as MatchmakingInspectTransaction;
		if (request != null)
		{
			if (rt.ResultsRaw.ContainsKey("inspectMessage"))
			{
				GameState.FailedPVP = true;

				// On the map scene, the pending scene change is cancelled and auto popups run once
				// the loading screen starts hiding. From any other scene, the combat session is
				// exited.
				if (ServiceLocator.SceneManager.ActiveScene == "MapScene")
				{
					ServiceLocator.LoadingScreen.HideBeginCallback = () => {
						(ServiceLocator.SceneManager.GetActiveScene() as MapScene).ProcessAutoPopups();
					};
					ServiceLocator.UIManager.CancelSceneChange();
				}
				else
				{
					ServiceLocator.PvpManager.ExitCombat();
				}

			}
			else
			{
				// The charge is taken before any field is parsed, so it still applies if a later
				// read throws.
				ServiceLocator.PvpManager.ChargePlayerForFindNext();

				// This key and the ones read with the indexer below must be present, because a
				// Dictionary indexer throws KeyNotFoundException when a key is missing.
				OpponentId = rt.ResultsRaw["opponentId"].ToString();
				Dictionary<string, object> res = DictionaryExtensions.GetSubtree(rt.ResultsRaw, "opponentResources");

				Dictionary<string, object> mapData = new Dictionary<string, object>();
				// Without opponentFixtures the map is loaded from an empty dictionary.
				if (rt.ResultsRaw.ContainsKey("opponentFixtures"))
				{
					mapData.Add("Fixtures", DictionaryExtensions.GetSubtree(rt.ResultsRaw, "opponentFixtures"));
				}

				// The key only needs to exist; its value is not read. IsStripped is cleared when
				// the key is absent.
				if (rt.ResultsRaw.ContainsKey("isStripped"))
				{
					IsStripped = true;
				}
				else
				{
					IsStripped = false;
				}

				Dictionary<string, object> pd = new Dictionary<string, object>();
				// Guild data is copied only when GuildMembership exists; the transient heroes come
				// from a separate key.
				if (rt.ResultsRaw.ContainsKey("GuildMembership"))
				{
					pd["GuildMembership"] = DictionaryExtensions.GetSubtree(rt.ResultsRaw, "GuildMembership");
					pd["TransientHeroes"] = DictionaryExtensions.GetSubtree(rt.ResultsRaw, "opponentTransientHeroes");
				}

				// Cleared before SetupPvpScene, whose stripping check reads it.
				IsReplay = false;
				ServiceLocator.CombatManager.RandomSeed = System.Convert.ToInt32(rt.ResultsRaw["randSeed"]);
				pd.Add("Heroes", DictionaryExtensions.GetSubtree(rt.ResultsRaw, "opponentHeroes"));
				pd.Add("ScreenName", rt.ResultsRaw["opponentScreenName"]);
				pd.Add("Counters", rt.ResultsRaw["counters"]);
				pd.Add("LastLoginDate", rt.ResultsRaw["opponentLastLogin"]);
				pd.Add("LastLogoutDate", rt.ResultsRaw["opponentLastLogout"]);
				// Stored as ints so SetupPvpScene can read them back as the trophy deltas and the
				// opponent count.
				pd.Add("opponentTrophyCount", System.Convert.ToInt32(rt.ResultsRaw["opponentTrophyCount"]));
				pd.Add("winTrophy", System.Convert.ToInt32(rt.ResultsRaw["winTrophy"]));
				pd.Add("loseTrophy", System.Convert.ToInt32(rt.ResultsRaw["loseTrophy"]));
				SetupPvpScene(pd, mapData, res);
			}
		}
	}

	/// <summary>
	/// Rebuilds a recorded fight. The attacker becomes GameState.ReplayPlayer and
	/// GameState.ReplayMap, the attacker's selection and units go into the session fields, and the
	/// defender goes through SetupPvpScene. Nothing happens unless the transaction is a
	/// GetReplayTransaction with a replayBlob.
	/// </summary>
	public void HandleReplayData(BaseTransaction rt, string opponentName)
	{
		GetReplayTransaction request = rt as GetReplayTransaction;
		if (request != null && rt.ResultsRaw.ContainsKey("replayBlob"))
		{
			var data = rt.ResultsRaw["replayBlob"] as Dictionary<string, object>;
			GameState.ReplayPlayer = new Player();
			GameState.ReplayPlayer.ScreenName = opponentName;
			var offenseHeroesAndCounters = new Dictionary<string, object>();
			offenseHeroesAndCounters["Heroes"] = data["OffenseHeroes"];
			offenseHeroesAndCounters["Counters"] = data["OffenseCounters"];
			if (data.ContainsKey("OffenseGuildMembership"))
			{
				offenseHeroesAndCounters["GuildMembership"] = DictionaryExtensions.GetSubtree(data, "OffenseGuildMembership");
				offenseHeroesAndCounters["TransientHeroes"] = DictionaryExtensions.GetSubtree(data, "OffenseTransientHeroes");
			}
			GameState.ReplayPlayer.loadFromServerData(offenseHeroesAndCounters, false);
			// Read from the attacker's counters. Because IsReplay is set before SetupPvpScene, a
			// replay still shows the defender's map.
			IsStripped = GameState.ReplayPlayer.GetCounterValue("PVPStrippedCombat", 0) > 0;
			GameState.ReplayMap = new Map();
			var offenseMapData = new Dictionary<string, object>();
			offenseMapData["Fixtures"] = DictionaryExtensions.GetSubtree(data, "OffenseFixtures");
			offenseMapData["Sync"] = data["Timestamp"];
			GameState.ReplayMap.loadFromServerData(offenseMapData, false);
			ServiceLocator.PvpManager.LeaderIds = new List<string>();
			ServiceLocator.PvpManager.TroopIds = new List<string>();
			var leaders = data["OffenseLeaders"] as List<object>;
			foreach (var leader in leaders)
			{
				ServiceLocator.PvpManager.LeaderIds.Add(leader.ToString());
			}
			var heroes = data["OffenseTroops"] as List<object>;
			foreach (var hero in heroes)
			{
				ServiceLocator.PvpManager.TroopIds.Add(hero.ToString());
			}
			// Takes the first transient hero in enumeration order. With none, GuildLeader keeps
			// whatever value it already held.
			if (GameState.ReplayPlayer.TransientHeroes.Count > 0)
			{
				foreach (var id in GameState.ReplayPlayer.TransientHeroes.Keys)
				{
					ServiceLocator.PvpManager.GuildLeader = id;
					break;
				}
			}

			ServiceLocator.PvpManager.AttackUnitData = new Dictionary<string, EntityPersistentData>();
			ServiceLocator.PvpManager.AttackUnits = new Dictionary<string, int>();
			var offenseUnits = data["OffenseUnits"] as Dictionary<string, object>;
			// Null entries are skipped, and each unit is counted under its own key.
			foreach (var kvp in offenseUnits)
			{
				if (kvp.Value != null)
				{
					var bValue = kvp.Value as Dictionary<string, object>;
					EntityPersistentData unit = new EntityPersistentData();
					unit.EntityTemplateId = bValue["Name"].ToString();
					unit.Load(bValue["PersistentData"] as Dictionary<string, object>);
					unit.EntityId = kvp.Key;
					ServiceLocator.PvpManager.AttackUnitData[kvp.Key] = unit;
					if (!ServiceLocator.PvpManager.AttackUnits.ContainsKey(kvp.Key))
					{
						ServiceLocator.PvpManager.AttackUnits[kvp.Key] = 0;
					}
					ServiceLocator.PvpManager.AttackUnits[kvp.Key] += 1;
				}
			}

			var mapData = new Dictionary<string, object>();
			mapData.Add("Fixtures", DictionaryExtensions.GetSubtree(data, "DefenseFixtures"));
			// The defense map shares the replay Timestamp with the offense map.
			mapData["Sync"] = data["Timestamp"];
			var playerData = new Dictionary<string, object>();
			if (data.ContainsKey("DefenseGuildMembership"))
			{
				playerData["GuildMembership"] = DictionaryExtensions.GetSubtree(data, "DefenseGuildMembership");
				playerData["TransientHeroes"] = DictionaryExtensions.GetSubtree(data, "DefenseTransientHeroes");
			}
			CombatLog = new PvpBattleLog();
			// The replay data is loaded before the seed is set from RandomSeed.
			ServiceLocator.CombatManager.LoadReplayData(data);
			ServiceLocator.CombatManager.RandomSeed = System.Convert.ToInt32(data["RandomSeed"]);
			playerData.Add("Heroes", DictionaryExtensions.GetSubtree(data, "DefenseHeroes"));
			// The defending side is named after the local player, while the attacker was named
			// with opponentName above.
			playerData.Add("ScreenName", GameState.Player.ScreenName);

			IsCombatRunning = true;
			WasRevenge = false;
			IsRevenge = false;
			// Set before SetupPvpScene so stripping is skipped there, and so FinishCombat later
			// shows the replay popup instead of settling rewards.
			IsReplay = true;

			// An empty resource dictionary makes the defender's coin and material totals zero.
			SetupPvpScene(playerData, mapData, new Dictionary<string, object>());
		}
	}

	/// <summary>
	/// Opens a waiting screen; both OnTryRevenge handlers below close it before showing their
	/// popup.
	/// </summary>
	public void TryRevengePlayer(PvpBattleResult data)
	{
		WaitingScreen.OpenScreen(JB.Loc("loading"));
		var transaction = new ROTryGetPvpOpponentInfoTransaction(data);
		transaction.queue();
	}

	public void OnTryRevengeSuccess(PvpBattleResult data)
	{
		WaitingScreen.CloseScreen(() => 
		{
			AttackPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<AttackPopup>("PVPChooseArmyPopupNew", true, true);
			popup.Setup(data);
		});
	}

	/// <summary>
	/// Maps the reason "Online" or "Shield" to its own message and any other value to a generic
	/// one. The defense history popup is queued behind that message.
	/// </summary>
	public void OnTryRevengeFailed(PvpBattleResult data, string reason)
	{
		WaitingScreen.CloseScreen(() => 
		{
			OneButtonPopup okPopup = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup");
			switch (reason)
			{
				case "Online":
				{
					okPopup.Setup(JB.Loc("revenge_fail_title"), JB.Loc("revenge_fail_body_online"));
				}
				break;

				case "Shield":
				{
					okPopup.Setup(JB.Loc("revenge_fail_title"), JB.Loc("revenge_fail_body_shield"));
				}
				break;

				default:
				{
					okPopup.Setup(JB.Loc("revenge_fail_title"), JB.Loc("revenge_fail_body"));
				}
				break;
			}
			BattleLogPopup popup = ServiceLocator.UIManager.QueuePopup<BattleLogPopup>("GatehouseLogPopup");
			popup.Setup(GameState.Player.DefenseHistory);
		});
	}

	/// <summary>
	/// Works like FindPvpOpponent, but targets the original attacker, marks the session as revenge
	/// and logs attack_start at once. DefenderPower is not set in this method, so the stat carries
	/// the value the field already holds.
	/// </summary>
	public void RevengePlayer(PvpBattleResult revengeTarget, List<string> heroIds, List<string> leaderIds, string guildLeaderId, int lastPower, bool AreUnitsFullyStaffed)
	{
		IsCombatRunning = true;
		TroopIds = heroIds;
		LeaderIds = leaderIds;
		GuildLeader = guildLeaderId;

		AttackerPower = lastPower;
		this.AreUnitsFullyStaffed = AreUnitsFullyStaffed;

		OpponentId = revengeTarget.AttackerId;
		RevengeTarget = revengeTarget;
		IsVictorious = false;
		IsRevenge = true;
		ServiceLocator.Stats.Count("pvp", "attack_start", AttackerPower.ToString(), DefenderPower.ToString(), FindAttempts.ToString(), AreHeroesFullyStaffed.ToString(), this.AreUnitsFullyStaffed.ToString());

		MatchmakingInspectTransaction transaction = new MatchmakingInspectTransaction(OpponentId);
		transaction.SuccessCallback = HandleOpponentData;
		transaction.queue();
	}

	/// <summary>
	/// Fills the session fields from the three dictionaries; a missing key leaves its field at 0.
	/// Loads the opponent's map and player, then shows the combat scene.
	/// </summary>
	public void SetupPvpScene(Dictionary<string, object> playerData, Dictionary<string, object> mapData, Dictionary<string, object> resources)
	{
		if (resources.ContainsKey("e_resource_coin"))
		{
			TotalDefenderCoins = System.Convert.ToInt32(resources["e_resource_coin"]);
		}
		else
		{
			TotalDefenderCoins = 0;
		}

		if (resources.ContainsKey("e_resource_upgradematerials"))
		{
			TotalDefenderMats = System.Convert.ToInt32(resources["e_resource_upgradematerials"]);
		}
		else
		{
			TotalDefenderMats = 0;
		}

		TrophiesOnWin = 0;
		TrophiesOnLose = 0;
		if (playerData.ContainsKey("winTrophy"))
		{
			TrophiesOnWin = System.Convert.ToInt32(playerData["winTrophy"]);
		}
		if (playerData.ContainsKey("loseTrophy"))
		{
			TrophiesOnLose = System.Convert.ToInt32(playerData["loseTrophy"]);
		}

		// Limits the loss to the attacker's current trophies, then makes it negative. Example: 30
		// trophies with loseTrophy 45 gives 30 - 45 < 0, so the loss becomes 30 and then -30; with
		// 100 trophies it stays 45 and becomes -45.
		double currentTrophies = GameState.CombatPlayer.GetResourceValue("e_resource_pvp_trophy");
		if (currentTrophies - TrophiesOnLose < 0)
		{
			TrophiesOnLose = (int)currentTrophies;
		}
		TrophiesOnLose *= -1;

		OpponentTrophies = 0;
		if (playerData.ContainsKey("opponentTrophyCount"))
		{
			OpponentTrophies = System.Convert.ToInt32(playerData["opponentTrophyCount"]);
		}

		TotalDefenderCoinsRemaining = TotalDefenderCoins;
		TotalDefenderMatsRemaining = TotalDefenderMats;

		OpponentMap = new Map();
		OpponentMap.loadFromServerData(mapData, false);
		OpponentPlayer = new Player();

		// The player is loaded and its defense heroes are filled from the map before any
		// stripping, so a stripped fight keeps those heroes and loses only the map.
		OpponentPlayer.loadFromServerData(playerData);
		OpponentPlayer.EnsureDefenseHeroes(OpponentMap);
		if (!IsReplay && IsStripped)
		{
			OpponentMap = new Map(); // Stripped combat
		}
		ServiceLocator.SceneManager.ShowScene("PvpMapScene", true, true, null);
	}

	public void LoadCombatFromRequirement(Requirement req)
	{
		LoadCombatFromAutoConfig(req.CounterName, new List<string>(req.ExtraArguments));
	}

	/// <summary>
	/// Trigger flags that are not strings become null entries through the as cast.
	/// </summary>
	public void LoadCombat(TriggerData data)
	{
		List<string> preferredHeroes = new List<string>();
		if (data.TriggerExtraFlags != null)
		{
			foreach (var t in data.TriggerExtraFlags)
			{
				preferredHeroes.Add(t as string);
			}
		}
		LoadCombatFromAutoConfig(data.ActionKey, preferredHeroes);
	}

	/// <summary>
	/// Turns each preferred entry into a hero id and passes the results to StartCombat as leaders.
	/// An exact id match is tried first; otherwise the first owned hero of that template, in
	/// enumeration order, is used. The troop list is then filled with up to ArmyMax of the other
	/// heroes. Example: ArmyMax 3, heroes A, B, C, D, preferred "B" gives leaders [B] and troops
	/// [A, C, D].
	/// </summary>
	public void LoadCombatFromAutoConfig(string entityTemplateId, List<string> preferredHeroes)
	{
		IsReplay = false;
		var heroIds = new List<string>();
		var processedPreferredHeroes = new List<string>();

		if (preferredHeroes != null)
		{
			foreach (var heroKey in preferredHeroes)
			{
				string parsedTarget = Util.ParseTarget(heroKey);
				if (!processedPreferredHeroes.Contains(parsedTarget))
				{
					// A specific hero ID (i.e., Gwynn_1232)
					if (GameState.Player.Heroes.ContainsKey(parsedTarget))
					{
						processedPreferredHeroes.Add(parsedTarget);
					}
					// A hero type (i.e., Gwynn)
					else
					{
						foreach (KeyValuePair<string, EntityPersistentData> kvp in GameState.Player.Heroes)
						{
							if (kvp.Value.EntityTemplateId == parsedTarget)
							{
								processedPreferredHeroes.Add(kvp.Key);
								break;
							}
						}
					}
				}
			}
		}
		var heroMax = (int)GameState.Player.GetCounterValue("ArmyMax");
		foreach (var kvp in GameState.Player.Heroes)
		{
			if (heroIds.Count >= heroMax)
			{
				break;
			}
			var id = kvp.Key;
			if (!processedPreferredHeroes.Contains(id) && !heroIds.Contains(id))
			{
				heroIds.Add(id);
			}
		}

		// Every shop unit of every war college starts at 0, then each stored unit adds 1 under its
		// template, and its data is recorded under its entity id.
		Dictionary<string, int> unitAmounts = new Dictionary<string, int>();
		ServiceLocator.PvpManager.AttackUnits = unitAmounts;
		ServiceLocator.PvpManager.AttackUnitData = new Dictionary<string, EntityPersistentData>();
		var warColleges = GameState.Map.WarColleges;
		foreach (EntityPersistentData data in warColleges)
		{
			GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(data.EntityTemplateId);

			PvpCraftingComponent crafting = template.GetComponent<PvpCraftingComponent>();
			Dictionary<string, object> args = new Dictionary<string, object>();
			args["BuildingID"] = data.EntityId;
			foreach (string unitId in crafting.Shop)
			{
				if (!unitAmounts.ContainsKey(unitId))
				{
					unitAmounts[unitId] = 0;
				}
			}
			foreach (EntityPersistentData unit in data.PvpCrafting.StoredUnits.Values)
			{
				unitAmounts[unit.EntityTemplateId] += 1;
				ServiceLocator.PvpManager.AttackUnitData[unit.EntityId] = unit;
			}
		}
		StartCombat(entityTemplateId, heroIds, processedPreferredHeroes);
	}

	/// <summary>
	/// PVE start. The start transaction is queued with the attack unit ids as they stand before any
	/// units are consumed, and before the template's offense units are added below. After that, the
	/// required resource is charged, stored units are consumed, and the troop and leader lists, the
	/// opponent and the defender power are built from the encounter template.
	/// </summary>
	public void StartCombat(string entityTemplateId, List<string> heroIds = null, List<string> leaderIds = null, string guildLeaderId = null, int playerPower = 0, bool AreUnitsFullyStaffed = false )
	{
		IsCombatRunning = true;
		WasRevenge = false;
		IsRevenge = false;
		IsReplay = false;

		GameLog.SessionLog("Starting PVE Combat " + entityTemplateId);

		if (AttackUnitData == null)
		{
			AttackUnitData = new Dictionary<string, EntityPersistentData>();
		}

		StartPVECombatTransaction rt = new StartPVECombatTransaction(
			entityTemplateId,
			AttackUnitData.Keys.ToList(),
			guildLeaderId
		);
		rt.queue();

		this.AttackerPower = playerPower;
		this.AreUnitsFullyStaffed = AreUnitsFullyStaffed;
		CombatEntityTemplateId = entityTemplateId;

		GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
		CombatComponent combatComponent = template.GetComponent<CombatComponent>();
		string reqResource = combatComponent.GetRequiredResource();
		int reqResourceAmount = combatComponent.GetRequiredResourceAmount();
		GameState.Player.GrantResource(reqResource, reqResourceAmount * -1);
		ServiceLocator.EventManager.Track(reqResource, reqResourceAmount * -1, "PVE");

		ConsumeAttackUnits();

		CombatLog = new PvpBattleLog();

		IsVictorious = false;
		startingHeroIds = heroIds;
		// A null heroIds selects every hero the player owns.
		TroopIds = (heroIds != null) ? heroIds : GameState.Player.Heroes.Keys.ToList();
		LeaderIds = leaderIds;
		GuildLeader = guildLeaderId;
		TotalDefenderCoins = (int)combatComponent.GetLoot("e_resource_coin");
		TotalDefenderMats = (int)combatComponent.GetLoot("e_resource_upgradematerials");

		TotalDefenderCoinsRemaining = TotalDefenderCoins;
		TotalDefenderMatsRemaining = TotalDefenderMats;
		OpponentPlayer = new Player();
		OpponentPlayer.loadFromLocalData(combatComponent.DefenseHeroes);
		int leaderMax = (int)GameState.Player.GetCounterValue("LeaderMax");
		// Template offense heroes are loaded into the local player as temporary heroes, which
		// DoExitCombat removes again. Each one joins the troops, and commanders move to the
		// leaders while there is room under LeaderMax.
		if (combatComponent.OffenseHeroes.Count > 0)
		{
			GameState.Player.loadFromLocalData(combatComponent.OffenseHeroes);
			foreach (var kvp in GameState.Player.Heroes)
			{
				var heroId = kvp.Key;
				var heroData = kvp.Value;
				if (heroData.Stats.isTemp)
				{
					if (!TroopIds.Contains(heroId))
					{
						TroopIds.Add(heroId);
					}
					if (heroData.Stats.heroConfig.IsCommander)
					{
						if (LeaderIds == null)
						{
							LeaderIds = new List<string>();
						}
						if (LeaderIds.Count < leaderMax)
						{
							LeaderIds.Add(heroId);
							TroopIds.Remove(heroId);
						}
					}
				}
			}
		}

		// Adds the template's units to the counts by name and creates one entity per unit, with
		// the template's level override, keyed by the new entity id.
		if (combatComponent.OffenseUnits.Count > 0)
		{
			if (AttackUnits == null)
			{
				AttackUnits = new Dictionary<string, int>();
			}
			if (AttackUnitData == null)
			{
				AttackUnitData = new Dictionary<string, EntityPersistentData>();
			}
			foreach (CombatUnitElement unit in combatComponent.OffenseUnits)
			{
				if (AttackUnits.ContainsKey(unit.Name))
				{
					AttackUnits[unit.Name] += unit.Amount;
				}
				else
				{
					AttackUnits.Add(unit.Name, unit.Amount);
				}
				for (int i = 0; i < unit.Amount; i++)
				{
					GameObject unitEntity = ServiceLocator.EntityTemplates.createEntityByName(unit.Name);
					EntityPersistentData unitData = GameObjectExtensions.GetData(unitEntity);
					unitData.Stats.EvolveLevelOverride = unit.Level;
					unitData.Stats.unitConfig = unit;
					AttackUnitData[GameObjectExtensions.GetEntityId(unitEntity)] = unitData;
				}
			}
		}

		// Leaders are filled automatically only when none were passed in. The template's
		// PreferredLeader heroes come first, then troops are moved from the front of the list.
		// Example: LeaderMax 2, troops [A, B, X], X matches the preferred leader: leaders [X],
		// troops [A, B], then A moves, giving leaders [X, A] and troops [B].
		if (LeaderIds == null)
		{
			LeaderIds = new List<string>();
			if (combatComponent != null && !String.IsNullOrEmpty(combatComponent.PreferredLeader))
			{
				foreach (var kvp in GameState.Player.Heroes)
				{
					var heroData = kvp.Value;
					if (heroData.EntityTemplateId == combatComponent.PreferredLeader)
					{
						if (!LeaderIds.Contains(kvp.Key))
						{
							LeaderIds.Add(kvp.Key);
						}
						if (TroopIds.Contains(kvp.Key))
						{
							TroopIds.Remove(kvp.Key);
						}
					}
				}
			}

			while (TroopIds.Count > 0 && LeaderIds.Count < leaderMax)
			{
				string leaderId = TroopIds[0];
				TroopIds.RemoveAt(0);
				LeaderIds.Add(leaderId);
			}
		}

		GameObject enemyTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
		CombatComponent combatConfig = enemyTemplate.GetComponent<CombatComponent>();
		List<CombatHeroElement> defenseHeroes = combatConfig.DefenseHeroes;
		int defenderPower = 0;
		// For each defense hero, builds temporary stat data at the configured level and adds its
		// power, truncated to int, to the defender power.
		for (int i = 0; i < defenseHeroes.Count; i += 1)
		{
			EntityPersistentData differenceData = new EntityPersistentData();
			GameObject entity = ServiceLocator.EntityTemplates.getEntityTemplateByName(Util.ParseTarget(defenseHeroes[i].Name));
			StatisticsComponent statComponent = entity.GetComponent<StatisticsComponent>();
			differenceData.Stats = new StatisticsData();
			differenceData.Stats.isTemp = true;
			differenceData.Stats.CurrentEquipment = new List<string>();
			differenceData.Stats.EvolveLevel = 1;
			differenceData.Stats.XP = ServiceLocator.GrowthCurveManager.GetXpRequiredForHeroLevel(defenseHeroes[i].Level);
			differenceData.Stats.Traits = new Dictionary<string, int>();
			differenceData.Stats.SyncWithCombatConfig(defenseHeroes[i], statComponent);
			defenderPower += (int)statComponent.GetPower(differenceData);
		}
		DefenderPower = defenderPower;

		OpponentMap = new Map();
		OpponentMap.loadFromLocalData(combatConfig.DefenseUnits);

		ServiceLocator.SceneManager.ShowScene("PvpMapScene", true, true, null);
	}

	/// <summary>
	/// PVP start, run after SetupPvpScene has shown the combat scene. It expects the active scene
	/// to be a PvpMapScene and LeaderIds, TroopIds and AttackUnitData to be set. Food is charged by
	/// GarrisonLevel, and leaders are listed before troops in both the quest hook and the
	/// transaction.
	/// </summary>
	public void StartCombat(int myPower, int theirPower, string defenderName, bool UnitsStaffed = false)
	{
		GameLog.SessionLog("Starting PVP Combat");
		DefenderName = defenderName;
		WasRevenge = IsRevenge;

		int level = (int)GameState.Player.GetCounterValue("GarrisonLevel");
		int cost = ServiceLocator.GameTuningManager.GetFindOpponentFoodCost(level);
		GameState.Player.GrantResource("e_resource_food", cost * -1);
		ServiceLocator.EventManager.Track("e_resource_food", cost * -1, "PVP");

		ConsumeAttackUnits();

		IsVictorious = false;
		AttackerPower = myPower;
		DefenderPower = theirPower;
		AreUnitsFullyStaffed = UnitsStaffed;
		ServiceLocator.Stats.Count("pvp", "attack_start", AttackerPower.ToString(), DefenderPower.ToString(), FindAttempts.ToString(), AreHeroesFullyStaffed.ToString(), AreUnitsFullyStaffed.ToString());
		ServiceLocator.QuestManager.HandleHeroRequirementHook("HeroAttackRequirement", (LeaderIds.ToArray().Concat(TroopIds.ToArray())).ToList(), 1);

		CombatLog = new PvpBattleLog();
		PvpMapScene scene = ServiceLocator.SceneManager.GetActiveScene() as PvpMapScene;
		scene.Intro();
		double revengeTargetTime = 0;
		// A revenge target is marked as revenged and its battle timestamp is sent; without a
		// target, 0 is sent.
		if (RevengeTarget != null)
		{
			RevengeTarget.HasBeenRevenged = true;
			revengeTargetTime = RevengeTarget.BattleTimestamp;
		}
		StartCombatTransaction rt = new StartCombatTransaction(OpponentId, DefenderPower, (LeaderIds.ToArray().Concat(TroopIds.ToArray())).ToList(), ServiceLocator.PvpManager.GuildLeader, AttackUnitData.Keys.ToList(), AttackUnits, IsRevenge, revengeTargetTime);
		rt.queue();
		// Cleared only after the transaction has captured it; WasRevenge keeps the value.
		IsRevenge = false;
	}

	public void ShowUnderAttackPopup()
	{
		UnderAttackPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<UnderAttackPopup>("UnderAttackPopup");
		popup.Setup();
	}

	/// <summary>
	/// Forces the running flag so FinishCombat's guard passes even when nothing in this session set
	/// it.
	/// </summary>
	public void HandleUnresolvedCombat()
	{
		IsCombatRunning = true;
		FinishCombat();
	}

	/// <summary>
	/// Takes one of three paths. A replay only opens the completion popup and leaves
	/// IsCombatRunning set. PVP queues the finish transaction with a hero delta. PVE queues its
	/// finish transaction unless the template has SkipVictory set. Outside replays, the guild
	/// leader is used up and cleared.
	/// </summary>
	public void FinishCombat()
	{
		if (!IsCombatRunning)
		{
			return;
		}
		if (!IsReplay && !String.IsNullOrEmpty(ServiceLocator.PvpManager.GuildLeader))
		{
			GameState.Player.UseTransientHero(ServiceLocator.PvpManager.GuildLeader);
			ServiceLocator.PvpManager.GuildLeader = null;
		}
		if (IsReplay)
		{
			ReplayCompletePopup popup = ServiceLocator.UIManager.OpenPopupImmediate<ReplayCompletePopup>("PVPReplayCompletePopup", true, true);
			popup.Setup();
		}
		else if (IsPvp)
		{
			int playerHeroesLeft = ServiceLocator.CombatManager.Offense.HeroesRemaining;
			int defenderHeroesLeft = ServiceLocator.CombatManager.Defense.HeroesRemaining;
			int heroStatDelta = 0;
			// A forfeit time of 0 or more in the last round means the player forfeited. Example: 6
			// offense heroes, and 5 defenders with 3 left, gives -6 + (5 - 3) = -4. Otherwise the
			// delta is heroes left minus defenders left, so 4 against 0 gives 4. RoundLogs must
			// not be empty.
			if (CombatLog.RoundLogs[ServiceLocator.PvpManager.CombatLog.RoundLogs.Count - 1].GetForfeitTime() >= 0)
			{
				int heroLogCount = ServiceLocator.CombatManager.Defense.Heroes.Count;
				int oldHeroStatDelta = -1 * ServiceLocator.CombatManager.Offense.Heroes.Count;
				int numRemovedByPlayerForfeit = heroLogCount - defenderHeroesLeft;
				heroStatDelta = oldHeroStatDelta + numRemovedByPlayerForfeit;
				ServiceLocator.EventManager.Track("PVPHeroWins", heroStatDelta, "HeroCombatEnd");
			}
			else
			{
				ServiceLocator.EventManager.Track("PVPHeroWins", playerHeroesLeft - defenderHeroesLeft, "HeroCombatEnd");
				heroStatDelta = playerHeroesLeft - defenderHeroesLeft;
			}
			GameLog.SessionLog("Finished PVP");
			FinishCombatTransaction rt = new FinishCombatTransaction(IsVictorious, heroStatDelta);
			rt.queue();
			HandleFinishCombat();
		}
		else
		{
			// With SkipVictory set, there is no finish transaction and no reward. Only the running
			// flag is cleared, and after that DoExitCombat returns at once, so the other session
			// fields stay as they are.
			bool finish = true;
			if (!string.IsNullOrEmpty(CombatEntityTemplateId))
			{
				GameLog.SessionLog("Finished PVE " + CombatEntityTemplateId);
				GameObject EntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(CombatEntityTemplateId);
				if (EntityTemplate.GetComponent<CombatComponent>().SkipVictory)
				{
					finish = false;
				}

				JB.EndCombatMilestone(CombatEntityTemplateId);
			}
			if (finish)
			{
				FinishPveCombatTransaction rt = new FinishPveCombatTransaction(CombatEntityTemplateId, IsVictorious);
				rt.queue();
				HandleFinishCombat();
			}
			else
			{
				IsCombatRunning = false;
			}
		}
	}

	/// <summary>
	/// Builds the outcome from the session fields. A PVP win moves the stored trophy deltas and the
	/// full defender totals, not the remaining amounts. A PVE win reads coins and materials from
	/// the template's loot and grants every other loot entry right here. A PVP loss swaps the
	/// deltas; a PVE loss gives zeros.
	/// </summary>
	protected PvpBattleResult GeneratePVPResult()
	{
		PvpBattleResult result = new PvpBattleResult();

		// Victory Rank
		if (IsVictorious)
		{
			result.VictoryStars = 1;

			// Trophies
			if (string.IsNullOrEmpty(CombatEntityTemplateId))
			{
				result.DefenderTrophyDelta = TrophiesOnLose;
				result.AttackerTrophyDelta = TrophiesOnWin;
				result.TotalCoins = TotalDefenderCoins;
				result.TotalMaterials = TotalDefenderMats;
			}
			else
			{
				GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(CombatEntityTemplateId);
				CombatComponent combatComponent = entityTemplate.GetComponent<CombatComponent>();
				List<CombatLootElement> loot = combatComponent.Loot;
				foreach (CombatLootElement lootEntry in loot)
				{
					if (lootEntry.Name == "e_resource_coin")
					{
						result.TotalCoins = (int)lootEntry.Amount;
					}
					else if (lootEntry.Name == "e_resource_upgradematerials")
					{
						result.TotalMaterials = (int)lootEntry.Amount;
					}
					else
					{
						result.ExtraRewards[lootEntry.Name] = (int)lootEntry.Amount;
						GameState.Player.GrantResource(lootEntry.Name, lootEntry.Amount);
					}
					ServiceLocator.EventManager.Track(lootEntry.Name, (int)lootEntry.Amount, "PVE");
				}
			}
		}
		else
		{
			if (string.IsNullOrEmpty(CombatEntityTemplateId))
			{
				result.DefenderTrophyDelta = TrophiesOnWin;
				result.AttackerTrophyDelta = TrophiesOnLose;
			}
			result.VictoryStars = 0;
		}
		return result;
	}

	/// <summary>
	/// Removes each attack unit id from every war college on GameState.PlayerMap; ids that are not
	/// stored there have no effect. AttackUnitData must not be null.
	/// </summary>
	public void ConsumeAttackUnits()
	{
		List<string> consumedUnitIds = AttackUnitData.Keys.ToList();
		List<EntityPersistentData> warColleges = GameState.PlayerMap.WarColleges;
		foreach (string consumedId in consumedUnitIds)
		{
			foreach (EntityPersistentData data in warColleges)
			{
				data.PvpCrafting.StoredUnits.Remove(consumedId);
			}
		}
	}

	/// <summary>
	/// Grants the attacker trophy delta, coins and materials, tracks them, and reports the new
	/// trophy total as the score. Example: a PVP loss with TrophiesOnLose of -30 grants -30
	/// trophies and 0 coins. A victory or defeat popup follows, or an immediate exit when there is
	/// no CombatLog.
	/// </summary>
	public void HandleFinishCombat()
	{
		TimeShim.PrepareForNormalPlay();
		if (ServiceLocator.CombatManager.CombatHUD != null && ServiceLocator.CombatManager.CombatHUD.RetreatPopup != null)
		{
			ServiceLocator.CombatManager.CombatHUD.RetreatPopup.Close();
		}
		PvpMapScene scene = ServiceLocator.SceneManager.GetActiveScene() as PvpMapScene;
		if (scene != null)
		{
			scene.BeginInteractionCheck();
		}
		PvpBattleResult result = GeneratePVPResult();
		if (result != null)
		{
			GameState.Player.GrantResource("e_resource_pvp_trophy", result.AttackerTrophyDelta);
			GameState.Player.GrantResource("e_resource_coin", result.TotalCoins);
			GameState.Player.GrantResource("e_resource_upgradematerials", result.TotalMaterials);

			ServiceLocator.EventManager.Track("e_resource_pvp_trophy", result.AttackerTrophyDelta, "PVP");
			ServiceLocator.EventManager.Track("e_resource_coin", result.TotalCoins, "PVP");
			ServiceLocator.EventManager.Track("e_resource_upgradematerials", result.TotalMaterials, "PVP");

			ServiceLocator.PlatformGamingNetworkManager.ReportScore((long)GameState.Player.GetResourceValue("e_resource_pvp_trophy"));

			if (CombatLog != null)
			{
				if (result.VictoryStars > 0)
				{
					// A PVE victory runs the CombatRequirement quest hook, and completes the
					// returned quests right away only for campaign templates.
					if (!IsPvp)
					{
						bool isCampaign = false;
						if (!String.IsNullOrEmpty(CombatEntityTemplateId))
						{
							GameObject EntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(CombatEntityTemplateId);
							if (EntityTemplate.GetComponent<CombatComponent>().isCampaign)
							{
								isCampaign = true;
							}
						}

						List<string> completedQuests = ServiceLocator.QuestManager.HandleRequirementHook("CombatRequirement", CombatEntityTemplateId);
						if (isCampaign)
						{
							tryCompleteQuest(completedQuests);
						}

						PvpVictoryPopupWithLoot popup = ServiceLocator.UIManager.OpenPopupImmediate<PvpVictoryPopupWithLoot>("PVPVictoryPopupNew", true, true);
						popup.Init(result);
					}
					else
					{
						PvpVictoryPopupWithLoot popup = ServiceLocator.UIManager.OpenPopupImmediate<PvpVictoryPopupWithLoot>("PVPVictoryPopupNew", true, true);
						popup.Init(result);
					}
				}
				else
				{
					if (!IsPvp)
					{
						PvpVictoryPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<PvpVictoryPopup>("PVPDefeatPopup", true, true);
						popup.Init(result);
					}
					else
					{
						PvpVictoryPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<PvpVictoryPopup>("PVPDefeatPopupNew", true, true);
						popup.Init(result);
					}
				}
			}
			else
			{
				ExitCombat();
			}
		}
		else
		{
			ExitCombat();
		}
	}

	/// <summary>
	/// Completes, by entity id, each listed quest that QuestManager reports as complete.
	/// </summary>
	protected void tryCompleteQuest(List<string> questIds)
	{
		foreach (string id in questIds)
		{
			if (ServiceLocator.QuestManager.IsQuestComplete(id))
			{
				EntityPersistentData data = GameState.Player.GetQuestByEntityTemplateId(id);
				ServiceLocator.QuestManager.CompleteQuest(data.EntityId, false);
			}
		}
	}

	/// <summary>
	/// Sends and counts the taunt, then deducts only the premium part of its purchase cost; any
	/// other currency in the requirements is not charged here.
	/// </summary>
	public void SendTaunt(string tauntId, string opponentId)
	{
		SendTauntTransaction rt = new SendTauntTransaction(tauntId, opponentId);
		rt.queue();
		ServiceLocator.Stats.Count("send_taunt", tauntId);

		GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(tauntId);
		ShopComponent shopConfig = template.GetComponent<ShopComponent>();
		Dictionary<string, int> reqs = shopConfig.ShopRequirements.GetConsumeAmounts("Purchase", null);
		if (reqs.ContainsKey("e_resource_premium"))
		{
			GameState.Player.GrantResource("e_resource_premium", -1 * reqs["e_resource_premium"]);
			ServiceLocator.Stats.Purchase(tauntId, "e_resource_premium", reqs["e_resource_premium"], 1, "taunts");
		}
	}

	public void ExitCombat()
	{
		DoExitCombat(true);
	}

	/// <summary>
	/// Removes temporary heroes and resets the session fields. TroopIds, LeaderIds, IsReplay,
	/// IsStripped, WasRevenge and the power fields keep their values. The scene changes only when
	/// asked and only from PvpMapScene.
	/// </summary>
	public void DoExitCombat(bool changeScenes)
	{
		if (!IsCombatRunning)
		{
			return;
		}
		// Ids are collected first because removing from a Dictionary while enumerating it throws
		// InvalidOperationException.
		List<string> transientKeys = new List<string>();
		foreach (KeyValuePair<string, EntityPersistentData> kvp in GameState.Player.Heroes)
		{
			if (kvp.Value.Stats.isTemp)
			{
				transientKeys.Add(kvp.Key);
			}
		}
		foreach (string id in transientKeys)
		{
			GameState.Player.Heroes.Remove(id);
		}
		IsCombatRunning = false;
		CombatLog = null;
		OpponentMap = null;
		OpponentPlayer = null;
		IsRevenge = false;
		RevengeTarget = null;
		AttackUnits = null;
		AttackUnitData = null;
		CombatEntityTemplateId = null;
		OpponentId = null;

		TotalDefenderCoins = 0;
		TotalDefenderMats = 0;

		ReplayId = string.Empty;

		TrophiesOnWin = 0;
		TrophiesOnLose = 0;

		OpponentTrophies = 0;

		if (changeScenes && ServiceLocator.SceneManager.ActiveScene == "PvpMapScene")
		{
			ServiceLocator.SceneManager.ShowScene("MapScene", true, true, null);
		}
	}

	public bool IsDefending()
	{
		// Uses the cached master defense id; true when that fixture has at least one assigned
		// hero.
		if (!String.IsNullOrEmpty(masterDefenseId) && GameState.Map.Fixtures[masterDefenseId].Defensive != null && GameState.Map.Fixtures[masterDefenseId].Defensive.HeroIds.Count > 0)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Rescans for the master defense and refreshes both capacities. With no master defense there
	/// is nothing to staff, so it returns true. Example: capacities of 2 leaders and 4 troops with
	/// 2 and 3 assigned gives false.
	/// </summary>
	public bool IsFullyDefending()
	{
		foreach (KeyValuePair<string, EntityPersistentData> kvp in GameState.Map.Fixtures)
		{
			var template = ServiceLocator.EntityTemplates.getEntityTemplateByName(kvp.Value.EntityTemplateId);
			if (kvp.Value.Defensive != null && template != null && template.GetComponent<DefensiveComponent>().MasterDefense)
			{
				masterDefenseId = kvp.Key;
				DefenderLeaderCapacity = template.GetComponent<DefensiveComponent>().LeaderCount;
				DefenderTroopCapacity = template.GetComponent<DefensiveComponent>().DefenderCount;
				break;
			}
		}

		if (String.IsNullOrEmpty(masterDefenseId)) // No defensive tower?
		{
			return true;
		}

		if (GameState.Player.DefenseLeaders == null || GameState.Player.DefenseLeaders.Count < DefenderLeaderCapacity)
		{
			return false;
		}

		if (GameState.Player.DefenseTroops == null || GameState.Player.DefenseTroops.Count < DefenderTroopCapacity)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Rebuilds the defense: first the owned, available preferred leaders and troops, with no hero
	/// used twice across both lists, then the free leader slots and the free troop slots are filled
	/// from all heroes in Util.HeroSortById order. Example: 1 leader and 2 troop slots, preferred
	/// leaders [H3], sorted heroes [H1, H2, H3] gives leaders [H3] and troops [H1, H2].
	/// </summary>
	public void SyncDefense(bool reportEvenIfNoDelta = false)
	{
		foreach (KeyValuePair<string, EntityPersistentData> kvp in GameState.Map.Fixtures)
		{
			var template = ServiceLocator.EntityTemplates.getEntityTemplateByName(kvp.Value.EntityTemplateId);
			if (kvp.Value.Defensive != null && template != null && template.GetComponent<DefensiveComponent>().MasterDefense)
			{
				masterDefenseId = kvp.Key;
				DefenderLeaderCapacity = template.GetComponent<DefensiveComponent>().LeaderCount;
				DefenderTroopCapacity = template.GetComponent<DefensiveComponent>().DefenderCount;
				break;
			}
		}

		if (string.IsNullOrEmpty(masterDefenseId)) // No defensive tower?
		{
			return;
		}
		List<string> leaders = new List<string>();
		List<string> troops = new List<string>();

		List<string> mergedLeaders = new List<string>();
		// Preferred entries are added without a capacity check, so they can go past the
		// capacities; the fill loops below then add nothing.
		foreach (var leaderId in PreferredDefenseLeaders)
		{
			if (!mergedLeaders.Contains(leaderId) && GameState.Player.Heroes.ContainsKey(leaderId) && GameState.Player.IsHeroAvailable(leaderId))
			{
				leaders.Add(leaderId);
				mergedLeaders.Add(leaderId);
			}
		}
		foreach (var heroId in PreferredDefenseTroops)
		{
			if (!mergedLeaders.Contains(heroId) && GameState.Player.Heroes.ContainsKey(heroId) && GameState.Player.IsHeroAvailable(heroId))
			{
				troops.Add(heroId);
				mergedLeaders.Add(heroId);
			}
		}

		List<string> allHeroIds = GameState.Player.Heroes.Keys.ToList();
		allHeroIds.Sort(Util.HeroSortById);
		foreach (string id in allHeroIds)
		{
			if (leaders.Count >= DefenderLeaderCapacity)
			{
				break;
			}
			if (!mergedLeaders.Contains(id) && GameState.Player.IsHeroAvailable(id)) // Skip duplicates
			{
				leaders.Add(id);
				mergedLeaders.Add(id);
			}
		}

		foreach (string id in allHeroIds)
		{
			if (troops.Count >= DefenderTroopCapacity)
			{
				break;
			}
			if (!mergedLeaders.Contains(id) && GameState.Player.IsHeroAvailable(id)) // Skip duplicates
			{
				troops.Add(id);
				mergedLeaders.Add(id);
			}
		}
		// Check to see if we actually need to update if different
		List<string> playerLeaders = GameState.Player.DefenseLeaders.Concat(GameState.Player.DefenseTroops).ToList();
		List<string> newLeaders = leaders.Concat(troops).ToList();
		// Compares the concatenated sequences in order, so leaders [A] with troops [B] matches
		// leaders [A, B] with no troops, and no update is sent.
		bool needToUpdateGuidHera = playerLeaders.SequenceEqual(newLeaders) == false;
		if (needToUpdateGuidHera || reportEvenIfNoDelta == true)
		{
			StartDefending(masterDefenseId, leaders, troops);
		}
	}

	/// <summary>
	/// Sums the power of the first available heroes in Util.HeroSortById order, up to the cached
	/// capacities, plus the map's defense power. Before any capacity scan both capacities are 0, so
	/// only the map power is counted.
	/// </summary>
	public double GetOptimalDefensePower()
	{
		int numCanDefend = DefenderLeaderCapacity + DefenderTroopCapacity;
		List<string> defenseHeroes = new List<string>();
		List<string> sortedHeroes = GameState.Player.Heroes.Keys.ToList();
		sortedHeroes.Sort(Util.HeroSortById);
		foreach (string id in sortedHeroes)
		{
			if (defenseHeroes.Count >= numCanDefend)
			{
				break;
			}
			if (GameState.Player.IsHeroAvailable(id))
			{
				defenseHeroes.Add(id);
			}
		}

		double heroPower = 0;
		foreach (string entityId in defenseHeroes)
		{
			EntityPersistentData data = GameState.Player.Heroes[entityId];
			GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(data.EntityTemplateId);
			heroPower += (int)template.GetComponent<StatisticsComponent>().GetPower(data);
		}
		return heroPower + GameState.PlayerMap.GetTotalDefensePower();
	}

	public double GetCurrentDefensePower()
	{
		double power = 0;
		// Each assigned defender must still be in GameState.Player.Heroes, because the indexer
		// below throws when an id is missing.
		List<string> defenseHeroes = GameState.Player.DefenseLeaders.Concat(GameState.Player.DefenseTroops).ToList();
		foreach (string heroId in defenseHeroes)
		{
			EntityPersistentData data = GameState.Player.Heroes[heroId];
			GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(data.EntityTemplateId);
			power += (int)template.GetComponent<StatisticsComponent>().GetPower(data);
		}
		return power + GameState.PlayerMap.GetTotalDefensePower();
	}
	
	/// <summary>
	/// Sorts by level, highest first, then by custom name with a culture-sensitive string.Compare.
	/// Example: levels 10 and 8 return -1, so the level-10 hero comes first.
	/// </summary>
	public static int DefenseStaffingSort(string s1, string s2)
	{
		EntityPersistentData data1 = GameState.Player.Heroes[s1];
		EntityPersistentData data2 = GameState.Player.Heroes[s2];
		if (data1.Stats.Level > data2.Stats.Level)
		{
			return -1;
		}
		if (data1.Stats.Level < data2.Stats.Level)
		{
			return 1;
		}
		return string.Compare(data1.Stats.CustomName, data2.Stats.CustomName);
	}

	/// <summary>
	/// Runs the quest hooks, stores both lists on the player by reference and queues the server
	/// update. The fixture display and the matching defense building's hero ids are refreshed,
	/// leaders first and then troops, only when a MapScene is active and the fixture is found.
	/// </summary>
	public void StartDefending(string buildingId, List<string> leaderIds, List<string> troopIds)
	{
		ServiceLocator.QuestManager.HandleHeroRequirementHook("HeroDefendRequirement", leaderIds, 1);
		ServiceLocator.QuestManager.HandleHeroRequirementHook("HeroDefendRequirement", troopIds, 1);
		GameState.Player.DefenseLeaders = leaderIds;
		GameState.Player.DefenseTroops = troopIds;
		GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(GameState.Map.Fixtures[buildingId].EntityTemplateId);
		MapScene scene = (ServiceLocator.SceneManager.GetActiveScene() as MapScene);
		if (scene != null)
		{
			GameObject fixture = scene.GetFixtureByPosition(GameState.Map.Fixtures[buildingId].Fixture.XPos, GameState.Map.Fixtures[buildingId].Fixture.YPos);
			if (fixture != null)
			{
				fixture.GetComponent<DefensiveInteraction>().UpdateInteraction();
				foreach (EntityPersistentData data in GameState.Map.DefenseBuildings)
				{
					if (data.EntityId == buildingId)
					{
						if (data.Defensive != null && data.Defensive.HeroIds != null)
						{
							data.Defensive.HeroIds.Clear();
							data.Defensive.HeroIds.AddRange(leaderIds);
							data.Defensive.HeroIds.AddRange(troopIds);
						}
					}
				}
			}
		}
		StartDefendingTransaction rt = new StartDefendingTransaction(buildingId, leaderIds, troopIds);
		rt.queue();
	}

	public void ShowDefendResults(List<string> heroes, int xpReward)
	{
		// Account XP is granted before the popup shows it.
		GameState.Player.GrantResource("e_resource_accountxp", xpReward);
		DefenseCompletePopup popup = ServiceLocator.UIManager.OpenPopupImmediate<DefenseCompletePopup>("GatehouseDefendCompletePopup", true, true);
		popup.Setup(heroes, xpReward);
	}

	/// <summary>
	/// Builds a new list on each call, with every fixture that has Defensive data.
	/// </summary>
	public List<string> DefenseBuildingIds
	{
		get
		{
			List<string> defenseBuildingIds = new List<string>();
			foreach (string id in GameState.Map.Fixtures.Keys)
			{
				if (GameState.Map.Fixtures[id].Defensive != null)
				{
					defenseBuildingIds.Add(id);
				}
			}
			return defenseBuildingIds;
		}
	}

	/// <summary>
	/// Adds defender and leader counts over all defensive fixtures, skipping templates without a
	/// DefensiveComponent. Example: buildings with 4 + 1 and 3 + 0 give 8.
	/// </summary>
	public int TotalDefenseCapacity
	{
		get
		{
			int capacity = 0;
			List<string> defenseBuildingIds = DefenseBuildingIds;
			foreach (string id in defenseBuildingIds)
			{
				string templateId = GameState.Map.Fixtures[id].EntityTemplateId;
				GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(templateId);
				DefensiveComponent defensiveComponent = template.GetComponent<DefensiveComponent>();
				if (defensiveComponent == null)
				{
					continue;
				}
				
				capacity += defensiveComponent.DefenderCount + defensiveComponent.LeaderCount;
			}
			return capacity;
		}
	}
	#endregion
}
