using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Client-side guild state beside the player's Guild: the guild leaderboard last loaded, the
/// flags the guild screens use to know what to reload, and the hero rental (storing a hero with
/// the guild, claiming it back, hiring a guild mate's hero).
/// </summary>
public class GuildManager
{
	public bool LeaderboardDirty = true;
	public bool EventLeaderboardDirty = true;
	public bool MemberLeaderboardDirty = true;
	public bool MembersDirty = true;
	public bool RosterDirty = true;
	public bool GuildSigilDirty = true;

	/// <summary>
	/// Server time (seconds) the leaderboard was last loaded.
	/// </summary>
	public double LastLeaderBoardLoadedTime = 0;

	/// <summary>
	/// Server time (seconds) the member list was last loaded.
	/// </summary>
	public double MembersUpdateTimestamp = 0;

	public List<GuildDigest> LeaderboardTop = new List<GuildDigest>();
	public List<GuildDigest> LeaderboardNeighbors = new List<GuildDigest>();

	/// <summary>
	/// The rank of the first guild in LeaderboardNeighbors.
	/// </summary>
	public int TopNeighborRank = 0;

	public GuildManager()
	{
	}

	public void SetLbTop(List<object> lbTop)
	{
		LeaderboardTop = ReadDigests(lbTop);
	}

	public void SetLbNeighbors(int topNeighborRank, List<object> lbNeighbors)
	{
		TopNeighborRank = topNeighborRank;
		LeaderboardNeighbors = ReadDigests(lbNeighbors);
	}

	/// <summary>
	/// Asks the server for guilds the player could join; the callback gets them as a list.
	/// </summary>
	public void GetGuildRecommendations(Action<List<GuildDigest>> callback)
	{
		ROGuildGetRecommendations transaction = new ROGuildGetRecommendations();
		transaction.SuccessCallback = delegate(BaseTransaction done)
		{
			ROGuildGetRecommendations result = done as ROGuildGetRecommendations;
			List<GuildDigest> digests = new List<GuildDigest>();
			if (result != null && result.LoadedResults != null)
			{
				digests.AddRange(result.LoadedResults.Values);
			}
			if (callback != null)
			{
				callback(digests);
			}
		};
		transaction.queue();
	}

	/// <summary>
	/// The player's guild changed: everything shown about it is reloaded and chat follows.
	/// </summary>
	public void OnGuildStateUpdated()
	{
		RosterDirty = true;
		MembersDirty = true;
		GuildSigilDirty = true;
		LeaderboardDirty = true;
		EventLeaderboardDirty = true;
		MemberLeaderboardDirty = true;

		if (ServiceLocator.Chat != null)
		{
			ServiceLocator.Chat.OnGuildStateUpdated();
		}
		if (ServiceLocator.UIManager != null && ServiceLocator.UIManager.TownHUD != null)
		{
			ServiceLocator.UIManager.TownHUD.SyncHUD();
		}
	}

	/// <summary>
	/// The guild's background colour, for the glow behind guild screens; white without a guild.
	/// </summary>
	public Color GetGlowColor()
	{
		if (GameState.Player != null && GameState.Player.Guild != null && !string.IsNullOrEmpty(GameState.Player.Guild.HeraldColorChoice))
		{
			return Util.HexToColor(GameState.Player.Guild.HeraldColorChoice);
		}
		return Color.white;
	}

	/// <summary>
	/// The rank icon of a guild role; a secret master shows as a member.
	/// </summary>
	public string GetSpriteForRole(string role)
	{
		switch (role)
		{
			case Guild.RANK_MASTER:
				return "IconGuildRankMaster@sprite";
			case Guild.RANK_OFFICER:
				return "IconGuildRankOfficer@sprite";
			default:
				return "IconGuildRankMember@sprite";
		}
	}

	/// <summary>
	/// Lends the hero to the guild for guild mates to hire: it is listed among the player's
	/// guild heroes from now.
	/// </summary>
	public void StoreHero(string heroId)
	{
		if (GameState.Player == null || GameState.Player.Guild == null || GameState.Player.GuildMembership == null)
		{
			GameLog.warn("GuildManager: cannot store a hero without a guild");
			return;
		}

		if (GameState.Player.GuildMembership.GuildHeroes == null)
		{
			GameState.Player.GuildMembership.GuildHeroes = new Dictionary<string, GuildHeroDigest>();
		}

		GuildHeroDigest digest = new GuildHeroDigest();
		EntityPersistentData hero;
		if (GameState.Player.Heroes.TryGetValue(heroId, out hero))
		{
			digest.InitFromEntityInstance(hero);
		}
		digest.EntityId = heroId;
		digest.OwnerId = GameState.Player.PlayerId;
		digest.OwnerName = GameState.Authentication.ScreenName;
		digest.StorageTime = (int)(ServiceLocator.time.projectedServerTimeInMilliseconds / 1000);
		GameState.Player.GuildMembership.GuildHeroes[heroId] = digest;
		GameState.Player.LastDonatedHero = heroId;

		GuildHeroStoreTransaction transaction = new GuildHeroStoreTransaction(GameState.Player.Guild.GuildId, heroId);
		transaction.queue();
		MembersDirty = true;
	}

	/// <summary>
	/// Takes the hero back from the guild; the answer (the coins it earned) is shown by the
	/// transaction, which also removes it from the guild heroes.
	/// </summary>
	public void ClaimRentalHero(string heroId)
	{
		if (GameState.Player == null || GameState.Player.Guild == null)
		{
			GameLog.warn("GuildManager: cannot claim a hero without a guild");
			return;
		}

		GuildHeroCollectTransaction transaction = new GuildHeroCollectTransaction(GameState.Player.Guild.GuildId, heroId);
		transaction.queue();
		MembersDirty = true;
	}

	/// <summary>
	/// Hires a guild mate's hero for the player's army, paying its rental cost in coins; false
	/// when the player has no guild or cannot pay.
	/// </summary>
	public bool HireRentalHero(GuildHeroDigest digest)
	{
		if (digest == null || GameState.Player == null || GameState.Player.Guild == null)
		{
			return false;
		}

		double cost = digest.RentalCost;
		if (GameState.Player.GetResourceValue("e_resource_coin") < cost)
		{
			return false;
		}

		GameState.Player.GrantResource("e_resource_coin", -cost);
		digest.Usages++;
		digest.LastUsageTime = (int)(ServiceLocator.time.projectedServerTimeInMilliseconds / 1000);

		// The hired hero joins the player's transient heroes for MaxHireTime seconds and one fight
		// (Player.UseTransientHero), as the server keeps it.
		Dictionary<string, object> traits = new Dictionary<string, object>();
		foreach (KeyValuePair<string, int> trait in digest.Traits ?? new Dictionary<string, int>())
		{
			traits[trait.Key] = trait.Value;
		}
		Dictionary<string, object> stats = new Dictionary<string, object>();
		stats["CustomName"] = digest.HeroName;
		stats["HairType"] = digest.HairType;
		stats["XP"] = digest.XP;
		stats["EquipmentLevel"] = digest.EquipmentLevel;
		stats["EvolveLevel"] = digest.EvolveLevel;
		stats["Traits"] = traits;
		Dictionary<string, object> transient = new Dictionary<string, object>();
		transient["EndTime"] = digest.LastUsageTime + MasterTuningComponent.Instance.MaxHireTime;
		transient["Uses"] = 1;
		EntityPersistentData hero = new EntityPersistentData();
		hero.EntityId = digest.EntityId;
		hero.EntityTemplateId = digest.EntityTemplateId;
		hero.Load(new Dictionary<string, object> { { "Statistics", stats }, { "Transient", transient } });
		hero.Initialize(ServiceLocator.EntityTemplates.getEntityTemplateByName(digest.EntityTemplateId, false));
		GameState.Player.TransientHeroes[digest.EntityId] = hero;

		GuildHeroHireTransaction transaction = new GuildHeroHireTransaction(GameState.Player.Guild.GuildId, digest.EntityId);
		transaction.queue();
		return true;
	}

	private static List<GuildDigest> ReadDigests(List<object> raw)
	{
		List<GuildDigest> digests = new List<GuildDigest>();
		if (raw == null)
		{
			return digests;
		}

		foreach (object item in raw)
		{
			Dictionary<string, object> data = item as Dictionary<string, object>;
			if (data != null)
			{
				GuildDigest digest = new GuildDigest();
				digest.loadFromServerData(data);
				digests.Add(digest);
			}
		}
		return digests;
	}
}
