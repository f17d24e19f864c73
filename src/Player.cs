using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The state the game keeps for one player: resources, counters, flags, tickers, heroes, quests,
/// inventory, guild membership, PvP history and the histories of purchases. The signed-in player
/// is filled by InitUserTransaction; opponents, replays and viewed players are filled from the
/// parts of the server data that their transactions pass on. Changes are applied here locally as
/// the game makes them, and the matching transactions tell the server.
/// </summary>
public class Player : MonoBehaviour
{
	public const string RESOURCE_ACCOUNT_XP = "e_resource_accountxp";
	public const string RESOURCE_PREMIUM = "e_resource_premium";
	public const string SUPPORT_EMAIL = "support@gamestudio.example";

	protected const double SECONDS_PER_DAY = 86400d;

	public string PlayerId;
	public string ScreenName;

	public Wallet Wallet = new Wallet();
	public Wallet EventWallet = new Wallet();
	public Inventory Inventory = new Inventory();
	public Dictionary<string, double> LBCurrency = new Dictionary<string, double>();

	public Dictionary<string, double> Counters = new Dictionary<string, double>();
	public Dictionary<string, double> DailyCounters = new Dictionary<string, double>();
	public Dictionary<string, double> Flags = new Dictionary<string, double>();
	/// <summary>
	/// Server times in milliseconds: regen tick marks keyed by resource, and timers keyed by name.
	/// </summary>
	public Dictionary<string, double> Tickers = new Dictionary<string, double>();
	public Dictionary<string, double> Notifs = new Dictionary<string, double>();
	public Dictionary<string, double> PlayerHistory = new Dictionary<string, double>();
	public Dictionary<string, int> JobHistory = new Dictionary<string, int>();
	public Dictionary<string, object> SessionState = new Dictionary<string, object>();

	public Dictionary<string, EntityPersistentData> Heroes = new Dictionary<string, EntityPersistentData>();
	public Dictionary<string, EntityPersistentData> TransientHeroes = new Dictionary<string, EntityPersistentData>();
	public Dictionary<string, EntityPersistentData> Quests = new Dictionary<string, EntityPersistentData>();

	public string InitialHero;
	public string SecondHero;
	public string LastRecruiterA;
	public string LastRecruiterB;
	public string LastDonatedHero;

	public Guild Guild;
	public GuildMember GuildMembership;
	public List<string> GuildInviteSent = new List<string>();
	public List<string> ClaimedRewardIds = new List<string>();
	public List<string> ClaimedAchievements = new List<string>();

	public List<string> DefenseLeaders = new List<string>();
	public List<string> DefenseTroops = new List<string>();
	public List<PvpBattleResult> DefenseHistory = new List<PvpBattleResult>();
	public string AttackerId;
	public string DefenderId;
	/// <summary>
	/// Server time in milliseconds at which the PvP shield ends; 0 when there is none.
	/// </summary>
	public double ShieldEndTime;

	public List<Subscription> Subscriptions = new List<Subscription>();
	public BlackMarketHistory BlackMarketHistory = new BlackMarketHistory();
	public BlackMarketEventHistory BlackMarketEventHistory;
	public List<PurchaseOrder> PurchaseHistory = new List<PurchaseOrder>();
	/// <summary>
	/// Each entry is the server time in seconds of a purchase and its amount in US dollars.
	/// </summary>
	public List<KeyValuePair<double, double>> SpendHistory = new List<KeyValuePair<double, double>>();
	public double LifetimeSpendUSD;
	public Dictionary<string, double> LtoOfferHistory = new Dictionary<string, double>();
	public string LastLTOOffered;
	public Dictionary<string, List<Grant>> PendingGrants = new Dictionary<string, List<Grant>>();

	public ChatConfiguration ChatConfiguration;
	public ScratchCard ScratchCard;

	/// <summary>
	/// Install time in Unix seconds; last login and logout in server milliseconds.
	/// </summary>
	public double InstallDate;
	public double LastLoginDate;
	public double LastLogoutDate;
	public int Happiness;
	public bool HasNewFriends;

	/// <summary>
	/// The UTC day (days since the Unix epoch) that the daily counters and job history belong to.
	/// </summary>
	protected long m_DailyDay = -1;
	protected bool m_ScratchCardResetPending;

	#region Loading

	/// <summary>
	/// Reads the server's player object. Keys that are absent leave the matching state empty, so
	/// the partial objects sent for opponents and replays (Heroes, Counters, ScreenName...) load
	/// the same way as the full one.
	/// </summary>
	public void loadFromServerData(Dictionary<string, object> data, bool currUser = false)
	{
		if (data == null)
		{
			GameLog.warn("Player.loadFromServerData called without data");
			return;
		}

		PlayerId = data.SafeGetString("PlayerId", PlayerId);
		ScreenName = data.SafeGetString("ScreenName", ScreenName);

		Wallet = new Wallet();
		if (data.ContainsKey("Wallet") && data["Wallet"] != null)
		{
			Wallet.loadFromServerData(data.GetSubtree("Wallet"));
		}

		EventWallet = new Wallet();
		if (data.ContainsKey("EventWallet") && data["EventWallet"] != null)
		{
			EventWallet.loadFromServerData(data.GetSubtree("EventWallet"));
		}

		Inventory = new Inventory();
		if (data.ContainsKey("Inventory"))
		{
			Inventory.loadFromServerData(data["Inventory"] as List<object>);
		}

		LBCurrency = ReadDoubles(data, "LeaderboardCurrencies");
		Counters = ReadDoubles(data, "Counters");
		DailyCounters = ReadDoubles(data, "DailyCounters");
		Flags = ReadDoubles(data, "Flags");
		Tickers = ReadDoubles(data, "Tickers");
		Notifs = ReadDoubles(data, "Notifs");
		PlayerHistory = ReadDoubles(data, "History");
		LtoOfferHistory = ReadDoubles(data, "LtoOfferHistory");

		JobHistory = new Dictionary<string, int>();
		foreach (KeyValuePair<string, double> kvp in ReadDoubles(data, "JobHistory"))
		{
			JobHistory[kvp.Key] = Convert.ToInt32(kvp.Value);
		}

		Heroes = ReadEntities(data, "Heroes");
		TransientHeroes = ReadEntities(data, "TransientHeroes");
		Quests = ReadEntities(data, "Quests");

		InitialHero = data.SafeGetString("InitialHero", null);
		SecondHero = data.SafeGetString("SecondHero", null);
		LastRecruiterA = data.SafeGetString("LastRecruiterA", null);
		LastRecruiterB = data.SafeGetString("LastRecruiterB", null);
		LastDonatedHero = data.SafeGetString("LastDonatedHero", null);
		LastLTOOffered = data.SafeGetString("LastLTOOffered", null);
		AttackerId = data.SafeGetString("AttackerId", null);
		DefenderId = data.SafeGetString("DefenderId", null);

		GuildMembership = null;
		if (data.ContainsKey("GuildMembership") && data["GuildMembership"] != null)
		{
			GuildMembership = new GuildMember();
			GuildMembership.loadFromServerObject(data.GetSubtree("GuildMembership"));
		}

		GuildInviteSent = data.GetStrings("GuildInviteSent");
		ClaimedRewardIds = data.GetStrings("ClaimedRewardIds");
		ClaimedAchievements = data.GetStrings("ClaimedAchievements");
		DefenseLeaders = data.GetStrings("DefenseLeaders");
		DefenseTroops = data.GetStrings("DefenseTroops");

		DefenseHistory = data.LoadList("DefenseHistory", delegate(Dictionary<string, object> entry)
		{
			PvpBattleResult result = new PvpBattleResult();
			result.loadFromServerData(entry);
			return result;
		});

		ShieldEndTime = data.SafeGetDouble("ShieldEndTime", 0);

		Subscriptions = data.LoadList("Subscriptions", delegate(Dictionary<string, object> entry)
		{
			Subscription sub = new Subscription();
			sub.loadFromServerData(entry);
			return sub;
		});

		BlackMarketHistory = new BlackMarketHistory();
		if (data.ContainsKey("BlackMarketHistory") && data["BlackMarketHistory"] != null)
		{
			BlackMarketHistory.loadFromServerData(data.GetSubtree("BlackMarketHistory"));
		}

		BlackMarketEventHistory = null;
		if (data.ContainsKey("BlackMarketEventHistory") && data["BlackMarketEventHistory"] != null)
		{
			BlackMarketEventHistory = new BlackMarketEventHistory();
			BlackMarketEventHistory.loadFromServerData(data.GetSubtree("BlackMarketEventHistory"));
		}

		PurchaseHistory = data.LoadList("PurchaseHistory", delegate(Dictionary<string, object> entry)
		{
			PurchaseOrder order = new PurchaseOrder();
			order.loadFromServerData(entry);
			return order;
		});

		SpendHistory = data.LoadList("SpendHistory", entry => new KeyValuePair<double, double>(entry.SafeGetDouble("Date", 0), entry.SafeGetDouble("Amount", 0)));
		LifetimeSpendUSD = data.SafeGetDouble("LifetimeSpendUSD", 0);

		PendingGrants = new Dictionary<string, List<Grant>>();
		Dictionary<string, object> pending = data.GetSubtree("PendingGrants");
		if (pending != null)
		{
			foreach (KeyValuePair<string, object> kvp in pending)
			{
				List<Grant> grants = new List<Grant>();
				List<object> rawGrants = kvp.Value as List<object>;
				if (rawGrants != null)
				{
					foreach (object rawGrant in rawGrants)
					{
						Dictionary<string, object> grantData = rawGrant as Dictionary<string, object>;
						if (grantData != null)
						{
							grants.Add(Grant.CreateFromData(grantData));
						}
					}
				}
				PendingGrants[kvp.Key] = grants;
			}
		}

		ScratchCard = null;
		if (data.ContainsKey("ScratchCard") && data["ScratchCard"] != null)
		{
			ScratchCard = new ScratchCard();
			ScratchCard.loadFromServerData(data.GetSubtree("ScratchCard"));
		}

		InstallDate = data.SafeGetDouble("InstallDate", 0);
		LastLoginDate = data.SafeGetDouble("LastLoginDate", 0);
		LastLogoutDate = data.SafeGetDouble("LastLogoutDate", 0);
		Happiness = data.SafeGetInt("Happiness", 0);
		HasNewFriends = data.SafeGetBool("HasNewFriends", false);

		SessionState = new Dictionary<string, object>();

		// The daily counters sent by the server belong to the day they are first used on.
		m_DailyDay = -1;

		// The signed-in player's name is the account's name until the account has its own.
		if (currUser && !string.IsNullOrEmpty(ScreenName) && string.IsNullOrEmpty(GameState.Authentication.ScreenName))
		{
			GameState.Authentication.ScreenName = ScreenName;
		}
	}

	/// <summary>
	/// Fills the heroes from a battle's configured heroes when there is no server data: heroes
	/// that carry their own persistent data keep it, the others are built from their template at
	/// the configured level. All of them are marked temporary so the battle's end removes them.
	/// </summary>
	public void loadFromLocalData(List<CombatHeroElement> heroes)
	{
		foreach (CombatHeroElement hero in heroes)
		{
			EntityPersistentData data;
			if (hero.HasPersistentData && hero.PersistentData != null)
			{
				data = hero.PersistentData;
				if (data.Stats == null)
				{
					data.Initialize(ServiceLocator.EntityTemplates.getEntityTemplateByName(Util.ParseTarget(hero.Name)));
				}
			}
			else
			{
				GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(Util.ParseTarget(hero.Name));
				StatisticsComponent statComponent = template.GetComponent<StatisticsComponent>();
				data = new EntityPersistentData();
				data.Initialize(template);
				data.Stats.EvolveLevel = hero.Evolve > 0 ? hero.Evolve : 1;
				data.Stats.XP = ServiceLocator.GrowthCurveManager.GetXpRequiredForHeroLevel(hero.Level);
				data.Stats.SyncWithCombatConfig(hero, statComponent);
			}

			data.Stats.isTemp = true;
			data.Stats.heroConfig = hero;
			if (string.IsNullOrEmpty(data.EntityId))
			{
				data.EntityId = !string.IsNullOrEmpty(hero.ID) ? hero.ID : Guid.NewGuid().ToString();
			}
			Heroes[data.EntityId] = data;
		}
	}

	protected static Dictionary<string, double> ReadDoubles(Dictionary<string, object> data, string key)
	{
		Dictionary<string, double> result = new Dictionary<string, double>();
		Dictionary<string, object> raw = data.GetSubtree(key);
		if (raw != null)
		{
			foreach (KeyValuePair<string, object> kvp in raw)
			{
				if (kvp.Value != null)
				{
					result[kvp.Key] = Convert.ToDouble(kvp.Value);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Entities arrive keyed by instance id, each with "Name" (template id) and "PersistentData".
	/// Blocks the data leaves out get their defaults from the template.
	/// </summary>
	protected static Dictionary<string, EntityPersistentData> ReadEntities(Dictionary<string, object> data, string key)
	{
		Dictionary<string, EntityPersistentData> result = new Dictionary<string, EntityPersistentData>();
		Dictionary<string, object> raw = data.GetSubtree(key);
		if (raw != null)
		{
			foreach (KeyValuePair<string, object> kvp in raw)
			{
				Dictionary<string, object> entity = kvp.Value as Dictionary<string, object>;
				if (entity == null)
				{
					continue;
				}
				EntityPersistentData entry = new EntityPersistentData();
				// The id is set before the blocks load, since some of them register it.
				entry.EntityId = entity.SafeGetString("InstanceId", kvp.Key);
				entry.EntityTemplateId = entity.SafeGetString("Name", null);
				entry.Load(entity.GetSubtree("PersistentData"));

				GameObject template = string.IsNullOrEmpty(entry.EntityTemplateId) ? null : ServiceLocator.EntityTemplates.getEntityTemplateByName(entry.EntityTemplateId, false);
				if (template != null)
				{
					entry.Initialize(template);
				}
				result[kvp.Key] = entry;
			}
		}
		return result;
	}

	#endregion

	#region Session

	/// <summary>
	/// Runs once the player, map, guild and chat are set up.
	/// </summary>
	public void OnLogin()
	{
		LastLoginDate = PlayerNowTime;
		if (InstallDate <= 0)
		{
			InstallDate = Math.Floor(PlayerNowTime / 1000d);
		}

		// The guild's own roster entry is this player's membership when the server sent none.
		if (Guild != null && GuildMembership == null)
		{
			GuildMembership = Guild.GetGuildMember(GameState.Authentication.PlatformUserId);
		}

		// Rented heroes that ran out of time or uses are dropped.
		double nowSeconds = PlayerNowTime / 1000d;
		List<string> expired = new List<string>();
		foreach (KeyValuePair<string, EntityPersistentData> kvp in TransientHeroes)
		{
			TransientData transient = kvp.Value.Transient;
			if (transient != null && (transient.EndTime < nowSeconds || transient.Uses <= 0))
			{
				expired.Add(kvp.Key);
			}
		}
		foreach (string id in expired)
		{
			TransientHeroes.Remove(id);
		}

		if (GameState.PlayerMap != null)
		{
			EnsureDefenseHeroes(GameState.PlayerMap);
		}

		// The limited-time offer of the session is picked from the offer history just loaded.
		if (ServiceLocator.LtoManager != null)
		{
			ServiceLocator.LtoManager.Initialize();
		}
	}

	public void LogState()
	{
		GameLog.info("Player " + PlayerId + " (" + ScreenName + "): heroes " + Heroes.Count
			+ ", transient heroes " + TransientHeroes.Count
			+ ", quests " + Quests.Count
			+ ", counters " + Counters.Count
			+ ", wallet entries " + Wallet.Values.Count
			+ ", inventory entries " + Inventory.Values.Count
			+ ", guild " + (Guild != null ? Guild.GuildId : "none")
			+ ", FTUE complete " + HasCompletedFTUE
			+ ", PvP registered " + HasRegisteredForPVP);
	}

	public void DoPollOnline()
	{
		UserOnlinePollTransaction poll = new UserOnlinePollTransaction();
		poll.queue();
	}

	/// <summary>
	/// The player left the game idle; the session ends here.
	/// </summary>
	public void OnUserUIIdled()
	{
		LastLogoutDate = PlayerNowTime;
	}

	public void SendSupportEmail()
	{
		string subject = "Support request";
		string body = "Player: " + PlayerId + "\nScreen name: " + ScreenName + "\nVersion: " + GameConstants.APP_VERSION + "\nPlatform: " + Application.platform + "\n\n";
		string url = "mailto:" + SUPPORT_EMAIL + "?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(body);
		Application.OpenURL(url);
	}

	/// <summary>
	/// Server time now, in milliseconds.
	/// </summary>
	public double PlayerNowTime
	{
		get { return ServiceLocator.time.projectedServerTimeInMilliseconds; }
	}

	#endregion

	#region Resources

	public double GetResourceValue(string name)
	{
		return GetResourceValue(name, true);
	}

	/// <summary>
	/// A missing wallet or inventory entry starts at the resource's initial value. With checkRegen
	/// a regenerating resource first adds the points its ticker has earned since the last tick.
	/// </summary>
	public double GetResourceValue(string name, bool checkRegen)
	{
		ResourceComponent rawResource = GetResourceComponent(name);
		if (rawResource == null)
		{
			GameLog.fatal("Couldn't find a resource identified by " + name);
			return 0;
		}

		double value = GetResourceRaw(rawResource, name);
		if (checkRegen && rawResource.Regen)
		{
			value += CheckEnergyTick(Convert.ToInt32(value), rawResource);
		}
		return value;
	}

	/// <summary>
	/// Adds amount (negative to spend), rounded, and keeps the result within the resource's
	/// minimum and its capacity unless enforceLimits is false. Gaining account XP past a level
	/// records the new level for the level-up popup.
	/// </summary>
	public void GrantResource(string resourceName, double amount, bool enforceLimits = true)
	{
		ResourceComponent rawResource = GetResourceComponent(resourceName);
		if (rawResource == null)
		{
			GameLog.warn("GrantResource: " + resourceName + " is not a resource");
			return;
		}

		int levelBefore = resourceName == RESOURCE_ACCOUNT_XP ? AccountLevel : 0;

		double value = GetResourceValue(resourceName);
		double newValue = Math.Round(amount + value);

		if (enforceLimits)
		{
			double max = GetMaxValue(rawResource);
			double min = rawResource.MinQuantity;
			if (!string.IsNullOrEmpty(rawResource.MinQuantityResource))
			{
				double rMin = GetResourceValue(rawResource.MinQuantityResource);
				if (rMin > min)
				{
					min = rMin;
				}
			}
			// A gain never takes a value down to the cap when it already stood above it.
			if (newValue > max && amount > 0)
			{
				newValue = Math.Max(max, value);
			}
			if (newValue < min)
			{
				newValue = min;
			}
		}

		SetResourceRaw(rawResource, resourceName, newValue);

		if (resourceName == RESOURCE_ACCOUNT_XP)
		{
			int levelAfter = AccountLevel;
			if (levelAfter > levelBefore)
			{
				SessionState["DidLevelUp"] = levelAfter;
			}
		}
	}

	/// <summary>
	/// The smaller of the resource's MaxQuantity and the value of its MaxQuantityResource; -1 when
	/// the name is no resource.
	/// </summary>
	public int GetMaxValue(string name)
	{
		ResourceComponent rawResource = GetResourceComponent(name);
		if (rawResource == null)
		{
			return -1;
		}
		return GetMaxValue(rawResource);
	}

	public int GetMaxValue(ResourceComponent rc)
	{
		int rValue = rc.MaxQuantity;
		if (!string.IsNullOrEmpty(rc.MaxQuantityResource))
		{
			int resourceMax = Convert.ToInt32(GetResourceValue(rc.MaxQuantityResource));
			if (resourceMax < rValue)
			{
				rValue = resourceMax;
			}
		}
		return rValue;
	}

	/// <summary>
	/// How much of the resource the player can hold, from the capacity resource its storage
	/// buildings raise.
	/// </summary>
	public double GetResourceCapacity(string name)
	{
		return GetMaxValue(name);
	}

	/// <summary>
	/// Event scores live in the event wallet under "eventKey_resourceName". The sum is floored and
	/// never goes below 0; the change actually applied is returned.
	/// </summary>
	public double GrantEventResource(string resourceName, string eventKey, double amount)
	{
		ResourceComponent rawResource = GetResourceComponent(resourceName);
		if (rawResource == null)
		{
			return 0;
		}

		double value = GetEventResourceValue(resourceName, eventKey);
		double newValue = Math.Floor(amount + value);
		if (newValue < 0)
		{
			if (rawResource.Premium)
			{
				return 0;
			}
			newValue = 0;
		}
		EventWallet.Values[eventKey + "_" + resourceName] = newValue;
		return newValue - value;
	}

	public double GetEventResourceValue(string name, string eventKey)
	{
		ResourceComponent rawResource = GetResourceComponent(name);
		if (rawResource == null)
		{
			GameLog.fatal("Couldn't find a resource identified by " + name);
			return 0;
		}

		string key = eventKey + "_" + name;
		if (!EventWallet.Values.ContainsKey(key))
		{
			EventWallet.Values[key] = rawResource.getInitialValue();
		}
		return EventWallet.Values[key];
	}

	/// <summary>
	/// Milliseconds until the regenerating resource gains its next point; 0 when it does not regen
	/// or is full.
	/// </summary>
	public int GetTimeUntilNextTick(string name)
	{
		ResourceComponent rc = GetResourceComponent(name);
		if (rc == null || !rc.Regen)
		{
			return 0;
		}

		// Brings the ticker up to date first.
		int value = Convert.ToInt32(GetResourceValue(name));
		int rMax = rc.RegenUpTo != -1 ? rc.RegenUpTo : GetMaxValue(rc);
		if (value >= rMax || !Tickers.ContainsKey(name))
		{
			return 0;
		}

		double remaining = Tickers[name] + GetEffectiveRegenRate(rc) - PlayerNowTime;
		return remaining > 0 ? (int)Math.Ceiling(remaining) : 0;
	}

	/// <summary>
	/// Regen duration in milliseconds: base seconds less the value of the modifier resource,
	/// clamped to the minimum and maximum seconds.
	/// </summary>
	public int GetEffectiveRegenRate(ResourceComponent ro)
	{
		int rDuration = ro.RegenDurationSecondsBase;
		if (ro.RegenDurationEntityTemplate != null)
		{
			rDuration -= Convert.ToInt32(GetResourceValue(ro.RegenDurationEntityTemplate.GetEntityTemplateId()));
		}
		if (rDuration < ro.RegenDurationSecondsMin)
		{
			rDuration = ro.RegenDurationSecondsMin;
		}
		if (rDuration > ro.RegenDurationSecondsMax)
		{
			rDuration = ro.RegenDurationSecondsMax;
		}
		return rDuration * 1000;
	}

	/// <summary>
	/// Adds a point for each full regen duration since the last tick, up to RegenUpTo (or the max
	/// when that is -1), and moves the ticker on by the durations used.
	/// </summary>
	protected int CheckEnergyTick(int currentValue, ResourceComponent rc)
	{
		string name = rc.gameObject.GetEntityTemplateId();
		double now = PlayerNowTime;
		int rMax = rc.RegenUpTo != -1 ? rc.RegenUpTo : GetMaxValue(rc);
		if (currentValue >= rMax)
		{
			// Time spent full does not count towards the next point.
			Tickers[name] = now;
			return 0;
		}

		int duration = GetEffectiveRegenRate(rc);
		if (duration <= 0)
		{
			return 0;
		}

		if (!Tickers.ContainsKey(name) || Tickers[name] <= 0)
		{
			Tickers[name] = now;
		}

		int rPoints = 0;
		double newTicker = Tickers[name];
		while (newTicker + duration <= now && rPoints + currentValue < rMax)
		{
			rPoints++;
			newTicker += duration;
		}

		if (rPoints > 0)
		{
			Tickers[name] = (rPoints + currentValue >= rMax) ? now : newTicker;
			SetResourceRaw(rc, name, rPoints + currentValue);
		}
		return rPoints;
	}

	protected ResourceComponent GetResourceComponent(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		GameObject resourceTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(name, false);
		if (resourceTemplate == null)
		{
			return null;
		}
		return resourceTemplate.GetComponent<ResourceComponent>();
	}

	protected double GetResourceRaw(ResourceComponent rawResource, string name)
	{
		if (rawResource.Storage == "inventory")
		{
			if (!Inventory.Values.ContainsKey(name))
			{
				InventoryItem newItem = new InventoryItem();
				newItem.Resource = name;
				newItem.Quantity = rawResource.getInitialValue();
				Inventory.Values[name] = newItem;
			}
			return Inventory.Values[name].Quantity;
		}
		if (rawResource.Storage == "leaderboard")
		{
			return LBCurrency.ContainsKey(name) ? LBCurrency[name] : 0;
		}
		if (rawResource.Storage != "wallet")
		{
			GameLog.warn("Unknown storage for " + name + " : " + rawResource.Storage + ", kept in the wallet");
		}
		if (!Wallet.Values.ContainsKey(name))
		{
			Wallet.Values[name] = rawResource.getInitialValue();
		}
		return Wallet.Values[name];
	}

	protected void SetResourceRaw(ResourceComponent config, string name, double value)
	{
		if (config.Storage == "inventory")
		{
			if (Inventory.Values.ContainsKey(name))
			{
				Inventory.Values[name].Quantity = value;
			}
			else
			{
				InventoryItem newItem = new InventoryItem();
				newItem.Resource = name;
				newItem.Quantity = value;
				Inventory.Values[name] = newItem;
			}
		}
		else if (config.Storage == "leaderboard")
		{
			LBCurrency[name] = value;
		}
		else
		{
			Wallet.Values[name] = value;
		}
	}

	/// <summary>
	/// Resources waiting in the harvest buildings that produce it.
	/// </summary>
	public double GetResourceValueInProducers(string resource)
	{
		return Math.Floor(SumOverProducers(resource, (hc, ep) => hc.GetCurrentHarvestValue(ep)));
	}

	public double GetTotalResourceProductionRatePerHour(string resource)
	{
		return SumOverProducers(resource, (hc, ep) => hc.GetCurrentHarvestRate(ep));
	}

	/// <summary>
	/// Adds up one figure of every harvest building of the own map that produces the resource
	/// (0 without a map).
	/// </summary>
	double SumOverProducers(string resource, Func<HarvestComponent, EntityPersistentData, double> valueOf)
	{
		double total = 0;
		Map map = OwnMap;
		if (map == null)
		{
			return 0;
		}
		foreach (EntityPersistentData ep in map.GetHarvestPointsForResource(resource))
		{
			HarvestComponent hc = ep.EntityTemplate.GetComponent<HarvestComponent>();
			total += valueOf(hc, ep);
		}
		return total;
	}

	/// <summary>
	/// The part of the resource that raids cannot take: the best protected share (0-1) among the
	/// buildings that protect it, applied to what the player holds.
	/// </summary>
	public double GetTotalResourcesProtected(string resource)
	{
		Map map = OwnMap;
		if (map == null)
		{
			return 0;
		}
		double share = 0;
		foreach (EntityPersistentData ep in map.GetProtectorsForResource(resource))
		{
			ResourceProtectionComponent protection = ep.EntityTemplate.GetComponent<ResourceProtectionComponent>();
			double protectedShare = resource == "e_resource_coin" ? Convert.ToDouble(protection.CoinProtected) : Convert.ToDouble(protection.MaterialsProtected);
			if (protectedShare > share)
			{
				share = protectedShare;
			}
		}
		return Math.Floor(GetResourceValue(resource) * share);
	}

	/// <summary>
	/// True when, for every positive delta, premium currency can buy it (and, with checkCapacity,
	/// it fits in storage), and the player holds enough premium for all of them together.
	/// </summary>
	public bool CanPurchaseCurrencies(Dictionary<string, int> amounts, bool checkCapacity)
	{
		if (amounts == null)
		{
			return true;
		}
		int totalGems = 0;
		foreach (KeyValuePair<string, int> kvp in amounts)
		{
			if (kvp.Value <= 0)
			{
				continue;
			}
			ResourceComponent rc = GetResourceComponent(kvp.Key);
			if (rc == null)
			{
				return false;
			}
			if (checkCapacity && !string.IsNullOrEmpty(rc.MaxQuantityResource) && GetResourceValue(rc.MaxQuantityResource) < kvp.Value + GetResourceValue(kvp.Key))
			{
				return false;
			}
			int gems = ServiceLocator.PremiumCurrencyManager.GetGemCostForResource(kvp.Key, kvp.Value);
			if (gems < 0)
			{
				return false;
			}
			totalGems += gems;
		}
		return totalGems <= GetResourceValue(RESOURCE_PREMIUM);
	}

	/// <summary>
	/// Buys with premium currency whatever is missing of each amount, all or nothing, and tells
	/// the server of each exchange. Returns false, changing nothing, when the player cannot afford
	/// or hold it all.
	/// </summary>
	public bool AttemptBulkCurrencyExchange(Dictionary<string, int> amounts, string source, string sourceId)
	{
		Dictionary<string, int> deltas = new Dictionary<string, int>();
		if (amounts != null)
		{
			foreach (KeyValuePair<string, int> kvp in amounts)
			{
				int missing = kvp.Value - (int)GetResourceValue(kvp.Key);
				if (missing > 0)
				{
					deltas[kvp.Key] = missing;
				}
			}
		}

		if (!CanPurchaseCurrencies(deltas, true))
		{
			return false;
		}

		foreach (KeyValuePair<string, int> kvp in deltas)
		{
			int gems = ServiceLocator.PremiumCurrencyManager.GetGemCostForResource(kvp.Key, kvp.Value);
			GrantResource(RESOURCE_PREMIUM, -gems);
			GrantResource(kvp.Key, kvp.Value);
			ServiceLocator.Stats.Purchase(kvp.Key, RESOURCE_PREMIUM, gems, kvp.Value, source, sourceId);
			ExchangeCurrencyTransaction exchange = new ExchangeCurrencyTransaction(kvp.Key, kvp.Value, sourceId);
			exchange.queue();
		}
		return true;
	}

	public bool HasEquippableGear()
	{
		foreach (string gearId in GetGearNeededByHeroes())
		{
			if (GetResourceValue(gearId) > 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True when some hero still needs this gear for its next equipment tier.
	/// </summary>
	public bool CanUseGear(string gearEtId)
	{
		return GetGearNeededByHeroes().Contains(gearEtId);
	}

	/// <summary>
	/// True when the item goes into the recipe of gear that some hero still needs and that the
	/// player does not hold yet.
	/// </summary>
	public bool CanUseCraftable(string itemEtId)
	{
		foreach (string gearId in GetGearNeededByHeroes())
		{
			if (GetResourceValue(gearId) > 0)
			{
				continue;
			}
			GameObject gearTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(gearId, false);
			ItemComponent item = gearTemplate != null ? gearTemplate.GetComponent<ItemComponent>() : null;
			if (item == null || item.Requirements == null || !item.Requirements.HasRequirements("Recipe"))
			{
				continue;
			}
			Dictionary<string, int> recipe = item.Requirements.GetConsumeAmounts("Recipe", null);
			if (recipe != null && recipe.ContainsKey(itemEtId))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The gear of each hero's next equipment tier that is not in the matching slot yet.
	/// </summary>
	protected HashSet<string> GetGearNeededByHeroes()
	{
		HashSet<string> needed = new HashSet<string>();
		foreach (EntityPersistentData hero in Heroes.Values)
		{
			if (hero.Stats == null || hero.Stats.isTemp)
			{
				continue;
			}
			GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(hero.EntityTemplateId, false);
			StatisticsComponent stats = template != null ? template.GetComponent<StatisticsComponent>() : null;
			if (stats == null || stats.EquipmentLevels == null)
			{
				continue;
			}
			int nextTier = (int)hero.Stats.EquipmentLevel + 1;
			if (nextTier >= stats.EquipmentLevels.Length || string.IsNullOrEmpty(stats.EquipmentLevels[nextTier].EquipmentCollection))
			{
				continue;
			}
			GameObject collectionTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(stats.EquipmentLevels[nextTier].EquipmentCollection, false);
			CollectionComponent collection = collectionTemplate != null ? collectionTemplate.GetComponent<CollectionComponent>() : null;
			if (collection == null || collection.Equipment == null)
			{
				continue;
			}
			for (int i = 0; i < collection.Equipment.Count; i++)
			{
				bool equipped = hero.Stats.CurrentEquipment != null && i < hero.Stats.CurrentEquipment.Count && hero.Stats.CurrentEquipment[i] == collection.Equipment[i];
				if (!equipped)
				{
					needed.Add(collection.Equipment[i]);
				}
			}
		}
		return needed;
	}

	#endregion

	#region Counters, flags, tickers and histories

	public double GetCounterValue(string name)
	{
		return GetCounterValue(name, 0);
	}

	public double GetCounterValue(string name, double defaultValue)
	{
		return Counters.GetOrDefault(name, defaultValue);
	}

	public void SetCounterValue(string name, double counterVal)
	{
		Counters[name] = counterVal;
	}

	public void incrementCounter(string counterName)
	{
		incrementCounter(counterName, 1);
	}

	public void incrementCounter(string counterName, double amount)
	{
		Counters[counterName] = GetCounterValue(counterName) + amount;
	}

	public double GetDailyCounterValue(string name, double defaultValue = 0)
	{
		CheckDailyReset();
		return DailyCounters.GetOrDefault(name, defaultValue);
	}

	public void SetDailyCounterValue(string name, double value)
	{
		CheckDailyReset();
		DailyCounters[name] = value;
	}

	/// <summary>
	/// Adds to today's counter and returns its new value.
	/// </summary>
	public double IncDailyCounterValue(string name, double amount)
	{
		double value = GetDailyCounterValue(name) + amount;
		SetDailyCounterValue(name, value);
		return value;
	}

	public double GetFlagValue(string name, double defaultValue = 0)
	{
		return Flags.GetOrDefault(name, defaultValue);
	}

	public void setFlag(string name, double value)
	{
		Flags[name] = value;
		new SetFlagTransaction(name, (int)value).queue();
	}

	public void incrementFlag(string name)
	{
		Flags[name] = GetFlagValue(name) + 1;
	}

	public bool HasSeenFlag(string name)
	{
		return GetFlagValue(name) > 0;
	}

	/// <summary>
	/// A named timer's end, in server milliseconds; -1 when it was never set.
	/// </summary>
	public double GetTicker(string name)
	{
		return Tickers.GetOrDefault(name, -1);
	}

	public void AddTicker(string name, double endTime)
	{
		Tickers[name] = endTime;
	}

	/// <summary>
	/// Adds delta to the lifetime history of the counter (starting from defaultValue) and returns
	/// the new total.
	/// </summary>
	public double UpdatePlayerHistory(string counterName, double deltaVal, double defaultValue = 0)
	{
		double value = PlayerHistory.GetOrDefault(counterName, defaultValue) + deltaVal;
		PlayerHistory[counterName] = value;
		return value;
	}

	public double GetPlayerHistoryValue(string counterName)
	{
		return PlayerHistory.GetOrDefault(counterName, 0);
	}

	public void ClaimAchievement(string achievementId)
	{
		if (!ClaimedAchievements.Contains(achievementId))
		{
			ClaimedAchievements.Add(achievementId);
		}
	}

	public bool CheckClaimedAchievement(string achievementId)
	{
		return ClaimedAchievements.Contains(achievementId);
	}

	public int CheckJobHistory(string jobEtId)
	{
		CheckDailyReset();
		return JobHistory.GetOrDefault(jobEtId, 0);
	}

	public void IncrementJobHistory(string jobEtId)
	{
		JobHistory[jobEtId] = CheckJobHistory(jobEtId) + 1;
	}

	public void ResetJobHistory(string jobEtId)
	{
		JobHistory.Remove(jobEtId);
	}

	/// <summary>
	/// The grants rolled ahead for one option of a decision point ("decisionId#choice").
	/// </summary>
	public List<Grant> GetPendingGrants(string key)
	{
		List<Grant> grants;
		return PendingGrants.TryGetValue(key, out grants) ? grants : new List<Grant>();
	}

	/// <summary>
	/// Once a decision is made, the grants rolled for all of its options are dropped.
	/// </summary>
	public void CleanupPendingGrants(string decisionId)
	{
		string prefix = decisionId + "#";
		List<string> keys = PendingGrants.Keys.Where(k => k == decisionId || k.StartsWith(prefix)).ToList();
		foreach (string key in keys)
		{
			PendingGrants.Remove(key);
		}
	}

	/// <summary>
	/// Daily counters and job tries belong to one UTC day; the first use on a later day clears
	/// them.
	/// </summary>
	protected void CheckDailyReset()
	{
		long today = CurrentUtcDay();
		if (m_DailyDay < 0)
		{
			m_DailyDay = today;
		}
		else if (today > m_DailyDay)
		{
			DailyCounters.Clear();
			JobHistory.Clear();
			m_DailyDay = today;
		}
	}

	protected long CurrentUtcDay()
	{
		return (long)Math.Floor(PlayerNowTime / 1000d / SECONDS_PER_DAY);
	}

	public double TimeUntilNextDayUTCMidnightResetInSeconds()
	{
		double nowSeconds = PlayerNowTime / 1000d;
		return (CurrentUtcDay() + 1) * SECONDS_PER_DAY - nowSeconds;
	}

	/// <summary>
	/// The local clock time of the next daily reset (UTC midnight), e.g. "4:00 PM".
	/// </summary>
	public string NextRegenResetTime()
	{
		DateTime resetUtc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds((CurrentUtcDay() + 1) * SECONDS_PER_DAY);
		return resetUtc.ToLocalTime().ToString("h:mm tt", System.Globalization.CultureInfo.InvariantCulture);
	}

	public string GetLocalTimeForNextJobReset()
	{
		return NextRegenResetTime();
	}

	/// <summary>
	/// Short name of the device's time zone: the initials of its name ("Pacific Standard Time"
	/// gives "PST"), or the name itself when it is one word.
	/// </summary>
	public string GetTimeZoneName()
	{
		TimeZoneInfo zone = TimeZoneInfo.Local;
		if (zone.Id == "UTC" || zone.Id == "Etc/UTC")
		{
			return "UTC";
		}
		string name = zone.IsDaylightSavingTime(DateTime.Now) ? zone.DaylightName : zone.StandardName;
		if (string.IsNullOrEmpty(name))
		{
			return "UTC";
		}
		string[] words = name.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length <= 1)
		{
			return name;
		}
		string initials = string.Empty;
		foreach (string word in words)
		{
			initials += char.ToUpperInvariant(word[0]);
		}
		return initials;
	}

	#endregion

	#region Purchases

	/// <summary>
	/// Records a confirmed store purchase so it is not granted again, and adds its price to the
	/// player's spend.
	/// </summary>
	public void RecordIAPComplete(string skuName, string transactionId)
	{
		if (GetPurchaseOrderById(transactionId) == null)
		{
			PurchaseOrder order = new PurchaseOrder();
			order.transactionId = transactionId;
			order.skuName = skuName;
			order.processedOn = (long)(PlayerNowTime / 1000d);
			order.verified = false;
			PurchaseHistory.Add(order);
		}

		double price = 0;
		if (ServiceLocator.IAP != null)
		{
			foreach (InAppPurchaseComponent iap in ServiceLocator.IAP.GetAvailablePurchases())
			{
				if (iap.SkuName == skuName)
				{
					price = Convert.ToDouble(iap.DefaultMSRP);
					break;
				}
			}
		}
		if (price > 0)
		{
			LifetimeSpendUSD += price;
			SpendHistory.Add(new KeyValuePair<double, double>(PlayerNowTime / 1000d, price));
		}
	}

	public PurchaseOrder GetPurchaseOrderById(string transactionId)
	{
		foreach (PurchaseOrder order in PurchaseHistory)
		{
			if (order.transactionId == transactionId)
			{
				return order;
			}
		}
		return null;
	}

	public double getTotalSpend()
	{
		return LifetimeSpendUSD;
	}

	public double getSpendInLastXDays(int days)
	{
		double since = PlayerNowTime / 1000d - days * SECONDS_PER_DAY;
		double total = 0;
		foreach (KeyValuePair<double, double> spend in SpendHistory)
		{
			if (spend.Key >= since)
			{
				total += spend.Value;
			}
		}
		return total;
	}

	#endregion

	#region Level and unlocks

	public int AccountLevel
	{
		get { return ServiceLocator.GrowthCurveManager.GetCurrentAccountLevel((int)GetResourceValue(RESOURCE_ACCOUNT_XP)); }
	}

	public int Level
	{
		get { return AccountLevel; }
	}

	public bool IsAtMaxLevel
	{
		get
		{
			int maxLevel = MasterTuningComponent.Instance != null ? MasterTuningComponent.Instance.MaxLevel : 0;
			if (maxLevel <= 0)
			{
				Dictionary<int, int> levels;
				maxLevel = ServiceLocator.GrowthCurveManager.LevelDistances.TryGetValue("e_level_account", out levels) && levels.Count > 0 ? levels.Keys.Max() : int.MaxValue;
			}
			return AccountLevel >= maxLevel;
		}
	}

	public int GuildhallLevel
	{
		get { return (int)GetCounterValue("GuildhallLevel"); }
	}

	/// <summary>
	/// The first-time flow ends with the "e_uxscript_ftue_complete" script.
	/// </summary>
	public bool HasCompletedFTUE
	{
		get { return GetCounterValue("e_uxscript_ftue_complete_completions") > 0; }
	}

	public bool HasRegisteredForPVP
	{
		get { return GetCounterValue("registered_for_pvp") > 0; }
	}

	/// <summary>
	/// Until the first (scripted) PvP battle is done, attacks must send every free hero.
	/// </summary>
	public bool HasPVPTrainingWheels
	{
		get { return GetCounterValue("used_fake_pvp") < 1; }
	}

	public bool CanSeeSubmenu
	{
		get { return HasCompletedFTUE; }
	}

	public bool CanSeeShop
	{
		get { return HasCompletedFTUE; }
	}

	public bool CanSeeGuitarPicks
	{
		get { return HasCompletedFTUE; }
	}

	public bool CanSeePVP
	{
		get { return HasCompletedFTUE || HasRegisteredForPVP; }
	}

	public bool CanSeeEvents
	{
		get { return HasCompletedFTUE; }
	}

	public bool CanSeePopulation
	{
		get { return HasCompletedFTUE; }
	}

	public bool CanSeeFood
	{
		get { return HasCompletedFTUE; }
	}

	/// <summary>
	/// Buying a builder is offered while the player has fewer builders than they can hold.
	/// </summary>
	public bool CanSeeBuildersUpsell
	{
		get { return HasCompletedFTUE && GetResourceValue("e_resource_builders") < GetResourceCapacity("e_resource_builders"); }
	}

	/// <summary>
	/// Recruiting again with the last pair is offered after the first recruit has finished.
	/// </summary>
	public bool CanSeeRecruitAgainExperience
	{
		get { return GetCounterValue("RecruitFinished") > 0; }
	}

	public bool CanChat
	{
		get
		{
			return HasCompletedFTUE
				&& !string.IsNullOrEmpty(GameState.Authentication.ScreenName)
				&& (ChatConfiguration == null || !ChatConfiguration.Banned);
		}
	}

	/// <summary>
	/// Joining a guild needs an embassy.
	/// </summary>
	public bool CanJoinGuild
	{
		get
		{
			Map map = OwnMap;
			return map != null && map.Embassy != null;
		}
	}

	public bool IsGuildMember
	{
		get { return Guild != null; }
	}

	public bool IsAtPopulationCap
	{
		get { return Heroes.Count >= GetCounterValue("PopulationMax"); }
	}

	#endregion

	#region Heroes

	/// <summary>
	/// Finds a hero from a target string: "&lt;PLAYERHERO&gt;" and "&lt;SECONDARYHERO&gt;" for
	/// the starting heroes, an instance id (own or rented hero), or a template id. Null when
	/// nothing matches.
	/// </summary>
	public EntityPersistentData ParseHero(string id)
	{
		if (string.IsNullOrEmpty(id))
		{
			return null;
		}
		if (id == "<PLAYERHERO>")
		{
			return !string.IsNullOrEmpty(InitialHero) && Heroes.ContainsKey(InitialHero) ? Heroes[InitialHero] : null;
		}
		if (id == "<SECONDARYHERO>")
		{
			return !string.IsNullOrEmpty(SecondHero) && Heroes.ContainsKey(SecondHero) ? Heroes[SecondHero] : null;
		}
		if (Heroes.ContainsKey(id))
		{
			return Heroes[id];
		}
		if (TransientHeroes.ContainsKey(id))
		{
			return TransientHeroes[id];
		}
		foreach (EntityPersistentData hero in Heroes.Values)
		{
			if (hero.EntityTemplateId == id)
			{
				return hero;
			}
		}
		return null;
	}

	public bool HasHeroByEntityTemplateId(string entityTemplateId)
	{
		foreach (EntityPersistentData hero in Heroes.Values)
		{
			if (hero.EntityTemplateId == entityTemplateId)
			{
				return true;
			}
		}
		return false;
	}

	public EntityPersistentData GetQuestByEntityTemplateId(string entityTemplateId)
	{
		foreach (EntityPersistentData quest in Quests.Values)
		{
			if (quest.EntityTemplateId == entityTemplateId)
			{
				return quest;
			}
		}
		return null;
	}

	/// <summary>
	/// Free for a new task: not on a quest, not recruiting and not injured. Defending heroes stay
	/// available.
	/// </summary>
	public bool IsHeroAvailable(string heroId)
	{
		return Heroes.ContainsKey(heroId)
			&& !IsHeroQuesting(heroId)
			&& !IsHeroRecruiting(heroId)
			&& !IsHeroInjured(heroId);
	}

	public bool IsHeroQuesting(string heroId)
	{
		return GetHeroQuest(heroId) != null;
	}

	/// <summary>
	/// The quest the hero is on; null when it is on none.
	/// </summary>
	public EntityPersistentData GetHeroQuest(string heroId)
	{
		foreach (EntityPersistentData quest in Quests.Values)
		{
			if (quest.Quest != null && quest.Quest.QuestHeroes != null && quest.Quest.QuestHeroes.Contains(heroId))
			{
				return quest;
			}
		}
		return null;
	}

	public bool IsHeroRecruiting(string heroId)
	{
		return FindRecruitmentPortal(OwnMap, heroId) != null;
	}

	/// <summary>
	/// The recruitment portal of the map the hero is recruiting at; null when it is at none or
	/// there is no map.
	/// </summary>
	public static EntityPersistentData FindRecruitmentPortal(Map map, string heroId)
	{
		if (map == null || string.IsNullOrEmpty(heroId))
		{
			return null;
		}
		foreach (EntityPersistentData fixture in map.Fixtures.Values)
		{
			if (fixture.Recruitment != null && (fixture.Recruitment.Hero0 == heroId || fixture.Recruitment.Hero1 == heroId))
			{
				return fixture;
			}
		}
		return null;
	}

	/// <summary>
	/// A quest injury stays until the hospital heals it.
	/// </summary>
	public bool IsHeroInjured(string heroId)
	{
		EntityPersistentData hero;
		if (!Heroes.TryGetValue(heroId, out hero) || hero.Stats == null)
		{
			return false;
		}
		return !string.IsNullOrEmpty(hero.Stats.InjurySeverity) && hero.Stats.InjuryDuration > 0;
	}

	public bool IsHeroDefending(string heroId)
	{
		return (DefenseLeaders != null && DefenseLeaders.Contains(heroId))
			|| (DefenseTroops != null && DefenseTroops.Contains(heroId));
	}

	/// <summary>
	/// First-time flow: the first pick becomes the player's own hero and is named next; the
	/// second and third picks join at once and are sent to the server with the building that
	/// trains their kind.
	/// </summary>
	public void PickFTUEHero(string entityTemplateId)
	{
		GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
		EntityPersistentData hero = new EntityPersistentData();
		hero.EntityId = Guid.NewGuid().ToString();
		hero.Initialize(template);

		if (string.IsNullOrEmpty(InitialHero))
		{
			InitialHero = hero.EntityId;
			FTUENameHeroPopup popup = ServiceLocator.UIManager.QueuePopup<FTUENameHeroPopup>("FTUENameHeroPopup", true, true);
			popup.Setup(hero);
			return;
		}

		Heroes[hero.EntityId] = hero;
		Map map = OwnMap;
		EntityPersistentData building = map != null ? map.GetTrainPointForEntityTemplateId(hero.EntityTemplateId) : null;
		string buildingId = building != null ? building.EntityId : string.Empty;

		StatisticsComponent stats = template.GetComponent<StatisticsComponent>();
		if (string.IsNullOrEmpty(SecondHero))
		{
			SecondHero = hero.EntityId;
			ServiceLocator.Stats.Count("hero", "grant", hero.EntityTemplateId, "second", stats != null ? stats.Class : string.Empty, stats != null ? stats.Sex : string.Empty);
			FTUEPickSecondHeroTransaction second = new FTUEPickSecondHeroTransaction(hero, buildingId);
			second.queue();
		}
		else
		{
			ServiceLocator.Stats.Count("hero", "grant", hero.EntityTemplateId, "third", stats != null ? stats.Class : string.Empty, stats != null ? stats.Sex : string.Empty);
			FTUEPickThirdHeroTransaction third = new FTUEPickThirdHeroTransaction(hero, buildingId);
			third.queue();
		}
	}

	/// <summary>
	/// A rented hero used in a battle loses one use; once it has none left it is gone.
	/// </summary>
	public void UseTransientHero(string heroId)
	{
		EntityPersistentData hero;
		if (!TransientHeroes.TryGetValue(heroId, out hero))
		{
			return;
		}
		if (hero.Transient != null)
		{
			hero.Transient.Uses--;
			if (hero.Transient.Uses > 0)
			{
				return;
			}
		}
		TransientHeroes.Remove(heroId);
	}

	#endregion

	#region PvP

	/// <summary>
	/// When no defense line-up was sent, it is taken from the heroes posted at the map's defense
	/// building: the first LeaderCount of them lead, the rest are troops. Ids of heroes this
	/// player does not have are left out.
	/// </summary>
	public void EnsureDefenseHeroes(Map map)
	{
		if (DefenseLeaders == null)
		{
			DefenseLeaders = new List<string>();
		}
		if (DefenseTroops == null)
		{
			DefenseTroops = new List<string>();
		}
		if (map == null || DefenseLeaders.Count > 0 || DefenseTroops.Count > 0)
		{
			return;
		}

		foreach (EntityPersistentData building in map.DefenseBuildings)
		{
			if (building.Defensive == null || building.Defensive.HeroIds == null || building.Defensive.HeroIds.Count == 0)
			{
				continue;
			}
			DefensiveComponent defensive = building.EntityTemplate.GetComponent<DefensiveComponent>();
			int leaderCount = defensive != null ? (int)defensive.LeaderCount : 0;
			foreach (object rawId in building.Defensive.HeroIds)
			{
				string heroId = rawId as string;
				if (string.IsNullOrEmpty(heroId) || !(Heroes.ContainsKey(heroId) || TransientHeroes.ContainsKey(heroId)))
				{
					continue;
				}
				if (DefenseLeaders.Count < leaderCount)
				{
					DefenseLeaders.Add(heroId);
				}
				else
				{
					DefenseTroops.Add(heroId);
				}
			}
			break;
		}
	}

	/// <summary>
	/// Power of the heroes posted for defense.
	/// </summary>
	public int GetTotalDefendingHeroPower()
	{
		int power = 0;
		IEnumerable<string> ids = (DefenseLeaders ?? new List<string>()).Concat(DefenseTroops ?? new List<string>());
		foreach (string heroId in ids)
		{
			EntityPersistentData hero = Heroes.ContainsKey(heroId) ? Heroes[heroId] : (TransientHeroes.ContainsKey(heroId) ? TransientHeroes[heroId] : null);
			if (hero == null)
			{
				continue;
			}
			GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(hero.EntityTemplateId, false);
			StatisticsComponent stats = template != null ? template.GetComponent<StatisticsComponent>() : null;
			if (stats != null)
			{
				power += (int)stats.GetPower(hero);
			}
		}
		return power;
	}

	/// <summary>
	/// Defending heroes plus the defense of the player's own map.
	/// </summary>
	public int GetDefensivePower()
	{
		Map map = OwnMap;
		return GetTotalDefendingHeroPower() + (map != null ? map.GetTotalDefensePower() : 0);
	}

	public int GetAttackWins()
	{
		return (int)GetCounterValue("PVPAttackWins");
	}

	public int GetAttackLosses()
	{
		return (int)GetCounterValue("PVPAttackLoss");
	}

	public int GetDefenseWins()
	{
		return (int)GetCounterValue("PVPDefenseWins");
	}

	public int GetDefenseLosses()
	{
		return (int)GetCounterValue("PVPDefenseLoss");
	}

	/// <summary>
	/// How many matchmaking attacks the food and coin held now pay for; 0 before registering.
	/// </summary>
	public int GetNumberOfPVPMatchesAvailable()
	{
		if (!HasRegisteredForPVP)
		{
			return 0;
		}
		int foodCost = ServiceLocator.GameTuningManager.GetFindOpponentFoodCost((int)GetCounterValue("GarrisonLevel"));
		if (foodCost <= 0)
		{
			return 0;
		}
		int matches = (int)Math.Floor(GetResourceValue("e_resource_food") / foodCost);
		if (GuildhallLevel >= 1)
		{
			int coinCost = ServiceLocator.GameTuningManager.GetFindOpponentCost(GuildhallLevel);
			if (coinCost > 0)
			{
				matches = Math.Min(matches, (int)Math.Floor(GetResourceValue("e_resource_coin") / coinCost));
			}
		}
		return matches;
	}

	/// <summary>
	/// Seconds of PvP shield left.
	/// </summary>
	public int ShieldTimeRemaining
	{
		get
		{
			double remaining = ShieldEndTime - PlayerNowTime;
			return remaining > 0 ? (int)Math.Ceiling(remaining / 1000d) : 0;
		}
	}

	/// <summary>
	/// Adds seconds of shield, from now or from the end of the shield already up.
	/// </summary>
	public void GrantShield(double seconds)
	{
		double start = Math.Max(ShieldEndTime, PlayerNowTime);
		ShieldEndTime = start + seconds * 1000d;
	}

	#endregion

	#region Events and cards

	public void ActivateEventMissions()
	{
		ServiceLocator.QuestManager.ActivateEventMissions();
	}

	/// <summary>
	/// Asks for a new scratch card when there is none or the current one is more than a day old.
	/// Only one request is out at a time.
	/// </summary>
	public void CheckForNewScratchCard()
	{
		if (m_ScratchCardResetPending)
		{
			return;
		}
		if (ScratchCard == null)
		{
			ScratchCard = new ScratchCard();
		}
		bool expired = PlayerNowTime / 1000d >= ScratchCard.StartTime + SECONDS_PER_DAY;
		if (!string.IsNullOrEmpty(ScratchCard.ScratchCardETID) && !expired)
		{
			return;
		}

		m_ScratchCardResetPending = true;
		ScratchCardResetTransaction reset = new ScratchCardResetTransaction();
		reset.SuccessCallback = (transaction) => { m_ScratchCardResetPending = false; };
		reset.FailureCallback = (transaction) => { m_ScratchCardResetPending = false; };
		reset.queue();
	}

	#endregion

	protected Map OwnMap
	{
		get { return GameState.PlayerMap != null ? GameState.PlayerMap : GameState.Map; }
	}
}
