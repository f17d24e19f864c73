using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// The game's grab bag of helpers: time and text formatting, hero sorting, placeholder targets,
/// once-only prompts, colour and vector parsing from config strings, and the seeded random
/// generator combat draws from.
/// </summary>
public static class Util
{
	private const double SECONDS_PER_MINUTE = 60d;
	private const double SECONDS_PER_HOUR = 3600d;
	private const double SECONDS_PER_DAY = 86400d;

	/// <summary>
	/// Combat's own generator: seeded from the combat seed before a battle, so a replay that
	/// draws in the same order gets the same numbers.
	/// </summary>
	public static SeededRandom CombatRandom = new SeededRandom();

	// Words the profanity check looks for, one a line in Resources/Data/profanity (lower case).
	private const string PROFANITY_LIST = "Data/profanity";
	// User ids of the game's official accounts, one a line in Resources/Data/official_accounts.
	private const string OFFICIAL_ACCOUNT_LIST = "Data/official_accounts";

	private static List<string> profaneWords;
	private static HashSet<string> officialAccounts;
	private static readonly List<string> storedLog = new List<string>();

	#region Time formatting

	/// <summary>
	/// Formats a duration in seconds as "1d 2h 3m 4s", leaving out leading zero units. A label
	/// refreshed every second (updateEvery1s) gets every unit down to the last; otherwise only the
	/// two largest are shown ("1d 2h", "5m 3s"). Without includeSecondNums the seconds are dropped
	/// and the minutes rounded up, so a timer never reads 0 while time is left. Negative durations
	/// read as zero.
	/// </summary>
	public static string FormatTime(double seconds, bool updateEvery1s = false, bool includeSecondNums = true)
	{
		long total = (long)Math.Ceiling(Math.Max(0d, seconds));
		if (!includeSecondNums)
		{
			total = (long)(Math.Ceiling(total / SECONDS_PER_MINUTE) * SECONDS_PER_MINUTE);
		}

		long days = total / (long)SECONDS_PER_DAY;
		long hours = (total % (long)SECONDS_PER_DAY) / (long)SECONDS_PER_HOUR;
		long minutes = (total % (long)SECONDS_PER_HOUR) / (long)SECONDS_PER_MINUTE;
		long secs = total % (long)SECONDS_PER_MINUTE;

		List<string> parts = new List<string>();
		if (days > 0)
		{
			parts.Add(days + "d");
		}
		if (hours > 0 || (parts.Count > 0 && (minutes > 0 || (includeSecondNums && secs > 0))))
		{
			parts.Add(hours + "h");
		}
		if (minutes > 0 || (parts.Count > 0 && includeSecondNums && secs > 0))
		{
			parts.Add(minutes + "m");
		}
		if (includeSecondNums && (secs > 0 || parts.Count == 0))
		{
			parts.Add(secs + "s");
		}
		if (parts.Count == 0)
		{
			parts.Add("0m");
		}
		if (!updateEvery1s && parts.Count > 2)
		{
			parts.RemoveRange(2, parts.Count - 2);
		}
		return string.Join(" ", parts.ToArray());
	}

	/// <summary>
	/// How long ago a chat or inbox message was sent (sentOnMs in server milliseconds), in its
	/// largest unit: "now", "5m ago", "3h ago", "2d ago".
	/// </summary>
	public static string FormatChatTime(long sentOnMs)
	{
		string elapsed = LargestUnit(SecondsSince(sentOnMs));
		return elapsed == null ? "now" : elapsed + " ago";
	}

	/// <summary>
	/// How long ago a guild member was last active (lastActiveMs in server milliseconds), in its
	/// largest unit: "now", "5m", "3h", "2d".
	/// </summary>
	public static string FormatActiveTime(long lastActiveMs)
	{
		string elapsed = LargestUnit(SecondsSince(lastActiveMs));
		return elapsed == null ? "now" : elapsed;
	}

	private static double SecondsSince(long timestampMs)
	{
		return Math.Max(0d, (ServiceLocator.time.projectedServerTimeInMilliseconds - timestampMs) / 1000d);
	}

	// Null below one minute.
	private static string LargestUnit(double seconds)
	{
		if (seconds >= SECONDS_PER_DAY)
		{
			return Math.Floor(seconds / SECONDS_PER_DAY) + "d";
		}
		if (seconds >= SECONDS_PER_HOUR)
		{
			return Math.Floor(seconds / SECONDS_PER_HOUR) + "h";
		}
		if (seconds >= SECONDS_PER_MINUTE)
		{
			return Math.Floor(seconds / SECONDS_PER_MINUTE) + "m";
		}
		return null;
	}

	/// <summary>
	/// Whole days since the time (in seconds) the player flag flagName holds; a flag that was
	/// never set counts from the epoch.
	/// </summary>
	public static int GetDaysPassed(string flagName)
	{
		double then = GameState.Player.GetFlagValue(flagName);
		double now = ServiceLocator.time.gameTime / 1000d;
		return (int)Math.Floor(Math.Max(0d, now - then) / SECONDS_PER_DAY);
	}

	/// <summary>
	/// Whole days since a server timestamp in milliseconds.
	/// </summary>
	public static int GetDaysPassed(double timestampMs)
	{
		double elapsedSeconds = (ServiceLocator.time.gameTime - timestampMs) / 1000d;
		return (int)Math.Floor(Math.Max(0d, elapsedSeconds) / SECONDS_PER_DAY);
	}

	#endregion

	#region Once-only prompts

	/// <summary>
	/// True the first time it is asked for a key, false ever after: the key is kept as a player
	/// flag, so it holds across sessions and devices.
	/// </summary>
	public static bool DoOnce(string key)
	{
		if (GameState.Player.GetFlagValue(key) > 0)
		{
			return false;
		}
		GameState.Player.setFlag(key, 1);
		return true;
	}

	/// <summary>
	/// True when the key was never done or was last done at least days ago, and then records now
	/// (in seconds, in the player flag key) as the last time.
	/// </summary>
	public static bool DoOnceEveryXDays(string key, int days)
	{
		if (GameState.Player.GetFlagValue(key) > 0 && GetDaysPassed(key) < days)
		{
			return false;
		}
		GameState.Player.setFlag(key, (int)(ServiceLocator.time.gameTime / 1000d));
		return true;
	}

	#endregion

	#region Heroes

	/// <summary>
	/// Strongest first (by power), then higher level, then by entity id so the order is stable.
	/// This is the order heroes are offered and auto-filled in.
	/// </summary>
	public static int HeroSort(EntityPersistentData left, EntityPersistentData right)
	{
		int result = GetHeroPower(right).CompareTo(GetHeroPower(left));
		if (result == 0)
		{
			result = Convert.ToDouble(right.Stats.Level).CompareTo(Convert.ToDouble(left.Stats.Level));
		}
		if (result == 0)
		{
			result = string.CompareOrdinal(left.EntityId, right.EntityId);
		}
		return result;
	}

	public static int HeroSortReverse(EntityPersistentData left, EntityPersistentData right)
	{
		return HeroSort(right, left);
	}

	/// <summary>
	/// HeroSort for the player's heroes given by entity id.
	/// </summary>
	public static int HeroSortById(string left, string right)
	{
		return HeroSort(GameState.Player.Heroes[left], GameState.Player.Heroes[right]);
	}

	/// <summary>
	/// By entity id only (ordinal), the same on every device; combat placement relies on it.
	/// </summary>
	public static int HeroIdSort(EntityPersistentData left, EntityPersistentData right)
	{
		return string.CompareOrdinal(left.EntityId, right.EntityId);
	}

	/// <summary>
	/// Guild heroes: higher level first, then evolve level, then equipment level, then entity id.
	/// </summary>
	public static int GuildHeroSort(GuildHeroDigest left, GuildHeroDigest right)
	{
		int result = right.Level.CompareTo(left.Level);
		if (result == 0)
		{
			result = right.EvolveLevel.CompareTo(left.EvolveLevel);
		}
		if (result == 0)
		{
			result = right.EquipmentLevel.CompareTo(left.EquipmentLevel);
		}
		if (result == 0)
		{
			result = string.CompareOrdinal(left.EntityId, right.EntityId);
		}
		return result;
	}

	public static int GuildHeroSortReverse(GuildHeroDigest left, GuildHeroDigest right)
	{
		return GuildHeroSort(right, left);
	}

	private static double GetHeroPower(EntityPersistentData hero)
	{
		GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(hero.EntityTemplateId);
		if (template == null)
		{
			return 0d;
		}
		StatisticsComponent stats = template.GetComponent<StatisticsComponent>();
		return stats == null ? 0d : stats.GetPower(hero);
	}

	/// <summary>
	/// A player's power as others see it: the power of the heroes defending plus the defense of
	/// the town's buildings.
	/// </summary>
	public static int CalculateTotalPower(Player player, Map map)
	{
		return player.GetTotalDefendingHeroPower() + map.GetTotalDefensePower();
	}

	/// <summary>
	/// How an opponent compares with the attacker, for the stats: "weak" below 80% of the
	/// attacker's power, "strong" above 120%, "even" between.
	/// </summary>
	public static string GetQuality(int myPower, int theirPower)
	{
		if (myPower <= 0)
		{
			return theirPower > 0 ? "strong" : "even";
		}
		double ratio = (double)theirPower / myPower;
		if (ratio < 0.8d)
		{
			return "weak";
		}
		if (ratio > 1.2d)
		{
			return "strong";
		}
		return "even";
	}

	/// <summary>
	/// A hero offered with parameters: "Level N Class". The level comes from "Level", or from
	/// "XP" through the growth curve, and is 1 otherwise.
	/// </summary>
	public static string DescribeHero(string entityTemplateId, Dictionary<string, object> parameters)
	{
		int level = 1;
		if (parameters != null && parameters.ContainsKey("Level"))
		{
			level = Convert.ToInt32(parameters["Level"]);
		}
		else if (parameters != null && parameters.ContainsKey("XP"))
		{
			level = ServiceLocator.GrowthCurveManager.GetCurrentHeroLevel(Convert.ToInt32(parameters["XP"]));
		}
		return JB.LocWithParams("level_class_label", Hash.Create("level", level.ToString("N0"), "class", JB.Loc(entityTemplateId, "Classes")));
	}

	/// <summary>
	/// Starts loading what the hero reveal shows (the hero's portrait and icon) so it is ready
	/// when the reveal opens (ResourceCache.Prefetch drops the objects it makes).
	/// </summary>
	public static void PrefetchHeroRevealAssets(EntityPersistentData hero)
	{
		if (hero == null || string.IsNullOrEmpty(hero.EntityTemplateId))
		{
			return;
		}
		GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(hero.EntityTemplateId);
		AssetComponent assets = template == null ? null : template.GetComponent<AssetComponent>();
		if (assets == null)
		{
			return;
		}
		if (!string.IsNullOrEmpty(assets.Profile))
		{
			ServiceLocator.ResourceCache.Prefetch(assets.Profile);
		}
		if (!string.IsNullOrEmpty(assets.Icon))
		{
			ServiceLocator.ResourceCache.Prefetch(assets.Icon);
		}
	}

	#endregion

	#region Targets

	/// <summary>
	/// Resolves the placeholders scripts and configs use for the player's own things:
	/// &lt;PLAYERHERO&gt; and &lt;SECONDARYHERO&gt; give the entity id of the player's first and
	/// second hero (with ET appended, their template id); &lt;PLAYERTRAINHOME&gt; gives the entity
	/// id of the training building for the first hero (with ET, its template id). Anything else,
	/// or a placeholder that cannot be resolved yet, comes back unchanged.
	/// </summary>
	public static string ParseTarget(string target)
	{
		if (string.IsNullOrEmpty(target) || target[0] != '<' || GameState.Player == null)
		{
			return target;
		}

		EntityPersistentData resolved = null;
		bool wantTemplate = false;
		switch (target)
		{
			case "<PLAYERHERO>":
			case "<PLAYERHEROET>":
				resolved = GetPlayerHero(GameState.Player.InitialHero);
				wantTemplate = target == "<PLAYERHEROET>";
				break;
			case "<SECONDARYHERO>":
			case "<SECONDARYHEROET>":
				resolved = GetPlayerHero(GameState.Player.SecondHero);
				wantTemplate = target == "<SECONDARYHEROET>";
				break;
			case "<PLAYERTRAINHOME>":
			case "<PLAYERTRAINHOMEET>":
				if (GameState.Map != null && GetPlayerHero(GameState.Player.InitialHero) != null)
				{
					resolved = GameState.Map.GetTrainPointForHero(GameState.Player.InitialHero);
				}
				wantTemplate = target == "<PLAYERTRAINHOMEET>";
				break;
		}

		if (resolved == null)
		{
			return target;
		}
		return wantTemplate ? resolved.EntityTemplateId : resolved.EntityId;
	}

	private static EntityPersistentData GetPlayerHero(string entityId)
	{
		if (string.IsNullOrEmpty(entityId) || !GameState.Player.Heroes.ContainsKey(entityId))
		{
			return null;
		}
		return GameState.Player.Heroes[entityId];
	}

	#endregion

	#region Text checks

	/// <summary>
	/// True when the text contains any word of the profanity list, ignoring case. Words are
	/// matched inside other text too, so "xBADx" is caught.
	/// </summary>
	public static bool IsStringProfane(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return false;
		}
		if (profaneWords == null)
		{
			profaneWords = new List<string>(ReadList(PROFANITY_LIST));
		}
		string lower = text.ToLowerInvariant();
		foreach (string word in profaneWords)
		{
			if (lower.Contains(word))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True for the user ids of the game's own accounts, whose chat lines carry the game's logo.
	/// </summary>
	public static bool IsOfficialAccount(string userId)
	{
		if (string.IsNullOrEmpty(userId))
		{
			return false;
		}
		if (officialAccounts == null)
		{
			officialAccounts = new HashSet<string>(ReadList(OFFICIAL_ACCOUNT_LIST));
		}
		return officialAccounts.Contains(userId);
	}

	// The non-empty, trimmed lines of a text file in Resources (lower-cased for the word list),
	// none when the file is missing.
	private static IEnumerable<string> ReadList(string resourcePath)
	{
		List<string> result = new List<string>();
		TextAsset asset = Resources.Load(resourcePath) as TextAsset;
		if (asset == null)
		{
			return result;
		}
		foreach (string line in asset.text.Split('\n'))
		{
			string entry = line.Trim();
			if (entry.Length > 0)
			{
				result.Add(resourcePath == PROFANITY_LIST ? entry.ToLowerInvariant() : entry);
			}
		}
		return result;
	}

	public static string Capitalize(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return text;
		}
		return char.ToUpperInvariant(text[0]) + text.Substring(1);
	}

	/// <summary>
	/// True for values config data can hold directly in a field: numbers, booleans, characters
	/// and strings. Null, lists and dictionaries are not.
	/// </summary>
	public static bool isPrimitive(object value)
	{
		if (value == null)
		{
			return false;
		}
		return value.GetType().IsPrimitive || value is string || value is decimal;
	}

	#endregion

	#region Parsing

	/// <summary>
	/// "RRGGBB" or "RRGGBBAA", with or without a leading '#'; alpha defaults to opaque.
	/// </summary>
	public static Color HexToColor(string hex)
	{
		if (string.IsNullOrEmpty(hex))
		{
			return Color.white;
		}
		hex = hex.Trim().TrimStart('#');
		byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
		byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
		byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
		byte a = hex.Length >= 8 ? byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) : (byte)255;
		return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
	}

	/// <summary>
	/// "r,g,b" or "r,g,b,a" from config. Components are 0 to 1, or 0 to 255 when any of them is
	/// above 1; alpha defaults to opaque.
	/// </summary>
	public static Color ParseColorFromConfig(string rgba)
	{
		float[] values = ParseFloats(rgba);
		bool bytes = false;
		foreach (float value in values)
		{
			if (value > 1f)
			{
				bytes = true;
			}
		}
		float scale = bytes ? 1f / 255f : 1f;
		float r = values.Length > 0 ? values[0] * scale : 0f;
		float g = values.Length > 1 ? values[1] * scale : 0f;
		float b = values.Length > 2 ? values[2] * scale : 0f;
		float a = values.Length > 3 ? values[3] * scale : 1f;
		return new Color(r, g, b, a);
	}

	/// <summary>
	/// "x,y,z" from config, parentheses allowed; missing components are 0.
	/// </summary>
	public static Vector3 ParseVector3FromConfig(string text)
	{
		float[] values = ParseFloats(text);
		return new Vector3(values.Length > 0 ? values[0] : 0f, values.Length > 1 ? values[1] : 0f, values.Length > 2 ? values[2] : 0f);
	}

	private static float[] ParseFloats(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return new float[0];
		}
		string[] parts = text.Trim().TrimStart('(').TrimEnd(')').Split(',');
		float[] values = new float[parts.Length];
		for (int i = 0; i < parts.Length; i++)
		{
			values[i] = float.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
		}
		return values;
	}

	#endregion

	#region Scene and device

	/// <summary>
	/// The first object named name at or below root, searching depth first; null when none.
	/// </summary>
	public static GameObject FindGameObjectRecursively(Transform root, string name)
	{
		if (root == null)
		{
			return null;
		}
		if (root.name == name)
		{
			return root.gameObject;
		}
		for (int i = 0; i < root.childCount; i++)
		{
			GameObject found = FindGameObjectRecursively(root.GetChild(i), name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	public static GameObject FindGameObjectRecursively(GameObject root, string name)
	{
		return root == null ? null : FindGameObjectRecursively(root.transform, name);
	}

	/// <summary>
	/// Screen position of the current touch (the mouse in the editor), Vector3.zero when nothing
	/// touches the screen. With several fingers down and a target given, the finger nearest the
	/// target's position on the gameboard camera is taken.
	/// </summary>
	public static Vector3 GetTouchPosition(GameObject target)
	{
		if (Input.touchCount > 0)
		{
			Vector2 best = Input.GetTouch(0).position;
			if (target != null && Input.touchCount > 1 && ServiceLocator.GameboardCamera != null)
			{
				Vector3 targetOnScreen = ServiceLocator.GameboardCamera.GetComponent<Camera>().WorldToScreenPoint(target.transform.position);
				Vector2 targetPoint = new Vector2(targetOnScreen.x, targetOnScreen.y);
				for (int i = 1; i < Input.touchCount; i++)
				{
					Vector2 position = Input.GetTouch(i).position;
					if ((position - targetPoint).sqrMagnitude < (best - targetPoint).sqrMagnitude)
					{
						best = position;
					}
				}
			}
			return new Vector3(best.x, best.y, 0f);
		}
		if (Input.GetMouseButton(0) || Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0))
		{
			return Input.mousePosition;
		}
		return Vector3.zero;
	}

	/// <summary>
	/// The Android API level of the device (e.g. 21 for Android 5.0); 0 on other platforms.
	/// </summary>
	public static int GetSDKLevel()
	{
		if (Application.platform != RuntimePlatform.Android)
		{
			return 0;
		}
		AndroidJavaClass version = new AndroidJavaClass("android.os.Build$VERSION");
		return version.GetStatic<int>("SDK_INT");
	}

	#endregion

	#region Combat draw log

	/// <summary>
	/// Keeps a line of the combat draw log (SeededRandom stores each logged draw here).
	/// </summary>
	public static void StoreLog(string line)
	{
		storedLog.Add(line);
	}

	/// <summary>
	/// Writes the stored draw log to the game log as one entry and starts a new one; nothing is
	/// written when it is empty.
	/// </summary>
	public static void PrintLog()
	{
		if (storedLog.Count == 0)
		{
			return;
		}
		StringBuilder text = new StringBuilder("Combat draws (" + storedLog.Count + "):");
		foreach (string line in storedLog)
		{
			text.Append('\n').Append(line);
		}
		storedLog.Clear();
		GameLog.info(text.ToString(), "CombatRandom");
	}

	#endregion
}
