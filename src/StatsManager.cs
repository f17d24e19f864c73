using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's analytics front (ServiceLocator.Stats). Every event is logged and handed to the
/// Countly plug-in through CountlyStatsManager; the Data Cortex plug-in is kept running on the
/// persistent "Stats" object so its batches are posted and the close is tracked. An event is a
/// name followed by up to five levels of taxonomy (kingdom, phylum, class, order, family, genus).
/// </summary>
public class StatsManager
{
	// The Countly key used once the server marks the device as a staging device.
	private const string COUNTLY_DEV_APP_ID = "YOUR_COUNTLY_DEV_APP_KEY";

	// Only one launch in this many sends the events passed to CountSample.
	private const int SAMPLE_RATE = 10;

	private static readonly string[] TAXONOMY = new string[] { "kingdom", "phylum", "class", "order", "family", "genus", "species", "variety" };

	/// <summary>
	/// Whether installs and revenue are also sent to Adjust.
	/// </summary>
	public bool ENABLE_ADJUST = true;

	private GameObject m_Root;
	private CountlyStatsManager m_Countly;
	private DataCortexStatsManager m_DataCortex;
	private bool m_Initialized = false;
	private string m_UserId;
	private float m_SessionStartTime = -1f;

	public StatsManager()
	{
	}

	/// <summary>
	/// Starts the plug-ins on the first call (they live on the "Stats" root, which survives
	/// restarts); each call after MarkUninit starts a new session. Called again once the user is
	/// identified so the events carry the user id.
	/// </summary>
	public void Init()
	{
		if (m_Root == null)
		{
			m_Root = GameObject.Find("Stats");
			if (m_Root == null)
			{
				m_Root = new GameObject("Stats");
			}
			UnityEngine.Object.DontDestroyOnLoad(m_Root);
		}

		if (m_Countly == null)
		{
			StartCountly();
		}

		if (m_DataCortex == null)
		{
			m_DataCortex = new DataCortexStatsManager();
			DataCortexUnityBehaviour behaviour = m_Root.GetComponent<DataCortexUnityBehaviour>();
			if (behaviour == null)
			{
				behaviour = m_Root.AddComponent<DataCortexUnityBehaviour>();
			}
			behaviour.Instance = m_DataCortex;
		}

		if (GameState.Authentication != null && !string.IsNullOrEmpty(GameState.Authentication.PlatformUserId))
		{
			if (m_UserId != GameState.Authentication.PlatformUserId)
			{
				m_UserId = GameState.Authentication.PlatformUserId;
				GameLog.info("[STATS] tracking user " + m_UserId);
			}
		}

		if (!m_Initialized)
		{
			m_Initialized = true;
			m_SessionStartTime = Time.realtimeSinceStartup;
			GameLog.info("[STATS] initialized");
		}
	}

	/// <summary>
	/// Ends the session on a client restart: the next Init starts a new one and reads the user
	/// again.
	/// </summary>
	public void MarkUninit()
	{
		if (m_Initialized)
		{
			Post("session_end", SessionLength(), null);
		}
		m_Initialized = false;
		m_UserId = null;
		m_SessionStartTime = -1f;
	}

	/// <summary>
	/// A staging device reports to the development key from then on.
	/// </summary>
	public void ChangeApiKeysToDev()
	{
		if (CountlyStatsManager.COUNTLY_APP_ID == COUNTLY_DEV_APP_ID)
		{
			return;
		}

		GameLog.warn("[STATS] switching to development analytics keys");
		CountlyStatsManager.COUNTLY_APP_ID = COUNTLY_DEV_APP_ID;

		if (m_Root != null)
		{
			Transform old = m_Root.transform.Find("Countly");
			if (old != null)
			{
				UnityEngine.Object.Destroy(old.gameObject);
			}
			StartCountly();
		}

		ENABLE_ADJUST = false;
		if (ServiceLocator.MainGame != null)
		{
			ServiceLocator.MainGame.ChangeAdjustToSandbox();
		}
	}

	/// <summary>
	/// Counts one occurrence of an event: the first value names it, the rest are its taxonomy.
	/// </summary>
	public void Count(params string[] names)
	{
		if (names == null || names.Length == 0 || string.IsNullOrEmpty(names[0]))
		{
			return;
		}

		Dictionary<string, string> segmentation = new Dictionary<string, string>();
		for (int i = 1; i < names.Length && i < TAXONOMY.Length; i++)
		{
			if (names[i] != null)
			{
				segmentation[TAXONOMY[i]] = names[i];
			}
		}

		Post(names[0], 1f, segmentation);
	}

	/// <summary>
	/// Counts like Count, but only on one launch in SAMPLE_RATE, for events too frequent to send
	/// from every client.
	/// </summary>
	public void CountSample(params string[] names)
	{
		if (PlayerPreferences.WarnSampling % SAMPLE_RATE == 0)
		{
			Count(names);
		}
	}

	/// <summary>
	/// Something bought with game currency: cost units of currencyId for quantity of itemId,
	/// followed by the taxonomy of where it was bought.
	/// </summary>
	public void Purchase(string itemId, string currencyId, int cost, int quantity = 1, params string[] taxonomy)
	{
		Dictionary<string, string> segmentation = new Dictionary<string, string>();
		segmentation["item"] = itemId ?? string.Empty;
		segmentation["currency"] = currencyId ?? string.Empty;
		segmentation["quantity"] = quantity.ToString();
		if (taxonomy != null)
		{
			for (int i = 0; i < taxonomy.Length && i + 1 < TAXONOMY.Length; i++)
			{
				if (taxonomy[i] != null)
				{
					segmentation[TAXONOMY[i + 1]] = taxonomy[i];
				}
			}
		}

		Post("purchase", cost, segmentation);
	}

	/// <summary>
	/// A real-money purchase of premium currency through a store.
	/// </summary>
	public void BuyIn(int premiumAmount, double price, string currencyCode, string store, string source, string sourceId)
	{
		Dictionary<string, string> segmentation = new Dictionary<string, string>();
		segmentation["amount"] = premiumAmount.ToString();
		segmentation["currency"] = currencyCode ?? string.Empty;
		segmentation["store"] = store ?? string.Empty;
		segmentation["source"] = source ?? string.Empty;
		segmentation["source_id"] = sourceId ?? string.Empty;

		Post("buy_in", (float)price, segmentation);
	}

	/// <summary>
	/// Game currency handed to the player (grants, rewards, refills).
	/// </summary>
	public void CurrencyGiven(string currencyId, int amount)
	{
		Dictionary<string, string> segmentation = new Dictionary<string, string>();
		segmentation["currency"] = currencyId ?? string.Empty;

		Post("currency_given", amount, segmentation);
	}

	/// <summary>
	/// A step of the player's progress; unnamed levels are left out.
	/// </summary>
	public void Milestone(string phylum, string className = null, string order = null, string family = null, string genus = null)
	{
		Count("milestone", phylum, className, order, family, genus);
	}

	/// <summary>
	/// The player's first session of the day.
	/// </summary>
	public void TrackDAU()
	{
		Count("dau", Application.platform.ToString(), GameConstants.APP_VERSION);
	}

	/// <summary>
	/// The game opened or came back to the foreground.
	/// </summary>
	public void TrackOpen()
	{
		if (m_SessionStartTime < 0f)
		{
			m_SessionStartTime = Time.realtimeSinceStartup;
		}
		Count("open", Application.platform.ToString(), GameConstants.APP_VERSION);
	}

	/// <summary>
	/// The game went to the background; the time since the session started is sent as the sum.
	/// </summary>
	public void TrackSuspend()
	{
		Post("suspend", SessionLength(), null);
		if (m_DataCortex != null)
		{
			m_DataCortex.PostCurrentBatch();
		}
	}

	private void StartCountly()
	{
		m_Countly = new CountlyStatsManager();
		m_Countly.Init(m_Root);
		m_Countly.Enabled = true;
	}

	private float SessionLength()
	{
		if (m_SessionStartTime < 0f)
		{
			return 0f;
		}
		return Time.realtimeSinceStartup - m_SessionStartTime;
	}

	private void Post(string eventName, float sum, Dictionary<string, string> segmentation)
	{
		if (!string.IsNullOrEmpty(m_UserId))
		{
			if (segmentation == null)
			{
				segmentation = new Dictionary<string, string>();
			}
			segmentation["user"] = m_UserId;
		}

		GameLog.debug("[STATS] " + eventName + " " + sum + (segmentation != null ? " " + Describe(segmentation) : string.Empty));

		if (m_Countly != null && m_Countly.Enabled)
		{
			m_Countly.Count(eventName, sum, segmentation);
		}
	}

	private static string Describe(Dictionary<string, string> segmentation)
	{
		List<string> parts = new List<string>();
		foreach (KeyValuePair<string, string> pair in segmentation)
		{
			parts.Add(pair.Key + "=" + pair.Value);
		}
		return string.Join(",", parts.ToArray());
	}
}
