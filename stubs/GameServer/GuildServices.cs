// Stands in for the game's server: the guild calls (GuildService/...), answered from the guilds the Store keeps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		/// <summary>Members a new guild takes (its e_resource_guild_capacity, the client's Guild.GetCapacity).</summary>
		internal const int GUILD_CAPACITY = 20;

		/// <summary>The guild of the calling player, or null.</summary>
		private JsonObject PlayerGuild(Call call)
		{
			return m_Store.FindGuild(Protocol.Text(call.Player["GuildMembership"] as JsonObject, "GuildId"));
		}

		private static JsonArray Roster(JsonObject guild)
		{
			if (!(guild["Roster"] is JsonArray))
			{
				guild["Roster"] = new JsonArray();
			}
			return (JsonArray)guild["Roster"];
		}

		private static JsonArray PendingInvites(JsonObject guild)
		{
			if (!(guild["PendingInvites"] is JsonArray))
			{
				guild["PendingInvites"] = new JsonArray();
			}
			return (JsonArray)guild["PendingInvites"];
		}

		private static JsonObject Member(JsonArray list, string playerId)
		{
			return list.OfType<JsonObject>().FirstOrDefault(m => Protocol.Text(m, "PlayerId") == playerId);
		}

		private static double Number(JsonObject obj, string name)
		{
			string text = Protocol.Text(obj, name);
			double value;
			return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
		}

		/// <summary>
		/// A roster entry (GuildMember.loadFromServerObject) for the player, as the server knows them now: the account level
		/// of the XP it keeps, the power the game last reported (StartDefending, StartCombat).
		/// </summary>
		private JsonObject MemberEntry(string playerId, string role, long now)
		{
			JsonObject account = m_Store.FindAccount(playerId);
			JsonObject player = m_Store.PlayerState(playerId)?["player"] as JsonObject;
			return new JsonObject
			{
				["PlayerId"] = playerId,
				["Role"] = role,
				["PlayerScreenName"] = Protocol.Text(account, "ScreenName"),
				["JoinedOn"] = now,
				["LastSeen"] = account?["LastSeen"]?.DeepClone() ?? now,
				["TrophyCount"] = Number(player?["Wallet"] as JsonObject, "e_resource_pvp_trophy"),
				["PlayerLevel"] = AccountLevel(Number(player?["Wallet"] as JsonObject, "e_resource_accountxp")),
				["Power"] = Number(player, "Power")
			};
		}

		/// <summary>The player's membership (Player.GuildMembership, read back at the next login), or none.</summary>
		private void SetMembership(string playerId, JsonObject guild, string role)
		{
			JsonObject player = m_Store.PlayerState(playerId)?["player"] as JsonObject;
			if (player == null)
			{
				return;
			}
			if (guild == null)
			{
				player.Remove("GuildMembership");
				return;
			}
			JsonObject previous = player["GuildMembership"] as JsonObject;
			player["GuildMembership"] = new JsonObject
			{
				["PlayerId"] = playerId,
				["Role"] = role,
				["GuildId"] = guild["Id"]?.DeepClone(),
				["GuildName"] = guild["Name"]?.DeepClone(),
				["HeraldShapeChoice"] = guild["HeraldShapeChoice"]?.DeepClone(),
				["HeraldColorChoice"] = guild["HeraldColorChoice"]?.DeepClone(),
				["HeraldForegoundColorChoice"] = guild["HeraldForegoundColorChoice"]?.DeepClone(),
				["GuildHeroes"] = previous?["GuildHeroes"]?.DeepClone() ?? new JsonObject()
			};
		}

		private static int Capacity(JsonObject guild)
		{
			return (int)Number(guild["Wallet"] as JsonObject, "e_resource_guild_capacity");
		}

		/// <summary>A guild as listings show it (GuildDigest.loadFromServerData).</summary>
		private static JsonObject Digest(JsonObject guild)
		{
			JsonArray roster = Roster(guild);
			JsonObject leader = roster.OfType<JsonObject>().FirstOrDefault(m => Protocol.Text(m, "Role") == "MASTER");
			JsonObject digest = new JsonObject();
			foreach (string key in new[] { "Id", "Name", "Description", "HeraldShapeChoice", "HeraldColorChoice", "HeraldForegoundColorChoice", "Level", "MinTrophies", "JoinPolicy" })
			{
				digest[key] = guild[key]?.DeepClone();
			}
			digest["MaxCapacity"] = Capacity(guild);
			digest["NumberOfMembers"] = roster.Count;
			digest["LeaderName"] = Protocol.Text(leader, "PlayerScreenName");
			digest["TotalTrophies"] = roster.OfType<JsonObject>().Sum(m => Number(m, "TrophyCount"));
			return digest;
		}

		/// <summary>
		/// CreateGuildTransaction: a new guild of that name led by the player, paid with the master tuning's GuildCreation
		/// cost (the client takes it too), {"result": "OK", "guild": ...}; else the reason as the result (NameEmpty,
		/// NameTaken, AlreadyInGuild, NotEnoughResources), which the client shows as guild_creation_failed_REASON.
		/// </summary>
		[Answers("GuildService/CreateGuild")]
		private JsonObject CreateGuild(Call call)
		{
			string name = Protocol.Text(call.Args, "guildName").Trim();
			if (name == "")
			{
				return new JsonObject { ["result"] = "NameEmpty" };
			}
			if (m_Store.FindGuildByName(name) != null)
			{
				return new JsonObject { ["result"] = "NameTaken" };
			}
			if (PlayerGuild(call) != null)
			{
				return new JsonObject { ["result"] = "AlreadyInGuild" };
			}
			if (!Pay(call, TownTemplates.Consumed(Templates.Component("e_master_tuning", "MasterTuning")?["WorldRequirements"] as JsonObject, "GuildCreation", "Purchase")))
			{
				return new JsonObject { ["result"] = "NotEnoughResources" };
			}
			string id = Guid.NewGuid().ToString("N");
			string playerId = Protocol.Text(call.Account, "PlatformUserId");
			JsonObject guild = new JsonObject
			{
				["Id"] = id,
				["Name"] = name,
				["Description"] = Protocol.Text(call.Args, "description"),
				["MOTD"] = Protocol.Text(call.Args, "motd"),
				["JoinPolicy"] = Protocol.Text(call.Args, "joinPolicy"),
				["HeraldShapeChoice"] = Protocol.Text(call.Args, "heraldShape"),
				["HeraldColorChoice"] = Protocol.Text(call.Args, "heraldColor"),
				["HeraldForegoundColorChoice"] = Protocol.Text(call.Args, "heraldForegroundColor"),
				["MinTrophies"] = Number(call.Args, "minTrophies"),
				["Level"] = 1,
				["ChatChannel"] = "guild-" + id,
				["CreatedOn"] = call.Now,
				["Wallet"] = new JsonObject { ["e_resource_guild_capacity"] = GUILD_CAPACITY },
				["Counters"] = new JsonObject(),
				["Roster"] = new JsonArray { MemberEntry(playerId, "MASTER", call.Now) },
				["PendingInvites"] = new JsonArray()
			};
			m_Store.Guilds[id] = guild;
			SetMembership(playerId, guild, "MASTER");
			Console.WriteLine("guild " + id + " \"" + name + "\" created by " + playerId);
			return new JsonObject { ["result"] = "OK", ["guild"] = guild.DeepClone() };
		}

		/// <summary>ROGuildGetRecommendations: open guilds with room, the fullest first.</summary>
		[Answers("GuildService/GetRecommendedGuilds")]
		private JsonObject GetRecommendedGuilds(Call call)
		{
			JsonArray results = new JsonArray();
			foreach (JsonObject guild in m_Store.Guilds.Select(g => g.Value as JsonObject)
				.Where(g => g != null && Protocol.Text(g, "JoinPolicy") == "Open" && Roster(g).Count < Capacity(g))
				.OrderByDescending(g => Roster(g).Count).Take(20))
			{
				results.Add(Digest(guild));
			}
			return new JsonObject { ["results"] = results };
		}

		/// <summary>GuildSearchTransaction: the guilds whose name holds the text.</summary>
		[Answers("GuildService/FindGuildByName")]
		private JsonObject FindGuildByName(Call call)
		{
			string text = Protocol.Text(call.Args, "name").Trim();
			JsonArray results = new JsonArray();
			foreach (JsonObject guild in m_Store.Guilds.Select(g => g.Value as JsonObject)
				.Where(g => g != null && Protocol.Text(g, "Name").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0))
			{
				results.Add(Digest(guild));
			}
			return new JsonObject { ["results"] = results };
		}

		/// <summary>GuildLoadTransaction: the whole guild with its roster.</summary>
		[Answers("GuildService/FindGuildById")]
		private JsonObject FindGuildById(Call call)
		{
			JsonObject guild = m_Store.FindGuild(Protocol.Text(call.Args, "guildId"));
			if (guild == null)
			{
				return new JsonObject();
			}
			return new JsonObject { ["guildFound"] = true, ["guild"] = guild.DeepClone() };
		}

		/// <summary>
		/// JoinGuildTransaction: an open guild with room takes the player ("OK" and the guild); an invite-only one keeps the
		/// request ("Pending"); a full one answers "Full".
		/// </summary>
		[Answers("GuildService/JoinGuild")]
		private JsonObject JoinGuild(Call call)
		{
			JsonObject guild = m_Store.FindGuild(Protocol.Text(call.Args, "guildId"));
			string playerId = Protocol.Text(call.Account, "PlatformUserId");
			string result;
			if (guild == null)
			{
				result = "NotFound";
			}
			else if (PlayerGuild(call) != null)
			{
				result = "AlreadyInGuild";
			}
			else if (Roster(guild).Count >= Capacity(guild))
			{
				result = "Full";
			}
			else if (Protocol.Text(guild, "JoinPolicy") != "Open")
			{
				if (Member(PendingInvites(guild), playerId) == null)
				{
					PendingInvites(guild).Add(MemberEntry(playerId, "MEMBER", call.Now));
				}
				JsonArray sent = call.Player["GuildInviteSent"] as JsonArray ?? new JsonArray();
				sent.Add(Protocol.Text(guild, "Id"));
				call.Player["GuildInviteSent"] = sent;
				result = "Pending";
			}
			else
			{
				Roster(guild).Add(MemberEntry(playerId, "MEMBER", call.Now));
				SetMembership(playerId, guild, "MEMBER");
				return new JsonObject { ["joinSuccess"] = true, ["result"] = "OK", ["guild"] = guild.DeepClone() };
			}
			return new JsonObject { ["joinSuccess"] = false, ["result"] = result };
		}

		/// <summary>
		/// LeaveGuildTransaction: the player leaves their guild; a leader's place goes to the longest-standing member,
		/// and a guild left empty is gone.
		/// </summary>
		[Answers("GuildService/LeaveGuild")]
		private JsonObject LeaveGuild(Call call)
		{
			JsonObject guild = PlayerGuild(call);
			string playerId = Protocol.Text(call.Account, "PlatformUserId");
			SetMembership(playerId, null, null);
			if (guild == null)
			{
				return new JsonObject();
			}
			JsonArray roster = Roster(guild);
			JsonObject member = Member(roster, playerId);
			if (member != null)
			{
				roster.Remove(member);
			}
			if (roster.Count == 0)
			{
				m_Store.Guilds.Remove(Protocol.Text(guild, "Id"));
			}
			else if (member != null && Protocol.Text(member, "Role") == "MASTER")
			{
				JsonObject heir = roster.OfType<JsonObject>().OrderBy(m => Number(m, "JoinedOn")).First();
				heir["Role"] = "MASTER";
				SetMembership(Protocol.Text(heir, "PlayerId"), guild, "MASTER");
			}
			return new JsonObject();
		}

		/// <summary>The caller's role in their guild (MASTER, OFFICER, MEMBER), or "" without one.</summary>
		private string MyRole(Call call, JsonObject guild)
		{
			return guild == null ? "" : Protocol.Text(Member(Roster(guild), Protocol.Text(call.Account, "PlatformUserId")), "Role");
		}

		/// <summary>
		/// ApproveGuildInviteTransaction: a leader or officer takes a player's request into the roster ("OK"); a request
		/// already taken answers "AlreadyAccepted"; a full guild, a player who joined another guild meanwhile or a request
		/// no longer there answer Full, AlreadyInGuild, NotFound (the client shows guild_approved_invite_failed_RESULT).
		/// </summary>
		[Answers("GuildService/ApproveGuildInvite")]
		private JsonObject ApproveGuildInvite(Call call)
		{
			JsonObject guild = PlayerGuild(call);
			string playerId = Protocol.Text(call.Args, "playerId");
			if (guild == null || MyRole(call, guild) == "MEMBER")
			{
				return new JsonObject { ["result"] = "NotAllowed" };
			}
			JsonObject request = Member(PendingInvites(guild), playerId);
			if (request == null)
			{
				return new JsonObject { ["result"] = Member(Roster(guild), playerId) != null ? "AlreadyAccepted" : "NotFound" };
			}
			if (Roster(guild).Count >= Capacity(guild))
			{
				return new JsonObject { ["result"] = "Full" };
			}
			DropRequest(guild, request);
			JsonObject requester = m_Store.PlayerState(playerId)?["player"] as JsonObject;
			if (requester == null || m_Store.FindGuild(Protocol.Text(requester["GuildMembership"] as JsonObject, "GuildId")) != null)
			{
				return new JsonObject { ["result"] = "AlreadyInGuild" };
			}
			Roster(guild).Add(MemberEntry(playerId, "MEMBER", call.Now));
			SetMembership(playerId, guild, "MEMBER");
			return new JsonObject { ["result"] = "OK" };
		}

		/// <summary>DeclineGuildInviteTransaction: a leader or officer drops a player's request.</summary>
		[Answers("GuildService/DeclineGuildInvite")]
		private JsonObject DeclineGuildInvite(Call call)
		{
			JsonObject guild = PlayerGuild(call);
			if (guild == null || MyRole(call, guild) == "MEMBER")
			{
				return new JsonObject { ["result"] = "NotAllowed" };
			}
			JsonObject request = Member(PendingInvites(guild), Protocol.Text(call.Args, "playerId"));
			DropRequest(guild, request);
			return new JsonObject { ["result"] = request != null ? "OK" : "NotFound" };
		}

		/// <summary>
		/// PromoteGuildMemberTransaction: a leader or officer makes a member an officer ("OK"); the leader hands an
		/// officer the lead and becomes an officer ("ABDICATED"). Anything else is "NotAllowed".
		/// </summary>
		[Answers("GuildService/PromoteMember")]
		private JsonObject PromoteMember(Call call)
		{
			JsonObject guild = PlayerGuild(call);
			string myRole = MyRole(call, guild);
			JsonObject member = Target(call, guild);
			string role = Protocol.Text(member, "Role");
			if (role == "MEMBER" && (myRole == "MASTER" || myRole == "OFFICER"))
			{
				SetRole(guild, member, "OFFICER");
				return new JsonObject { ["result"] = "OK" };
			}
			if (role == "OFFICER" && myRole == "MASTER")
			{
				SetRole(guild, Member(Roster(guild), Protocol.Text(call.Account, "PlatformUserId")), "OFFICER");
				SetRole(guild, member, "MASTER");
				return new JsonObject { ["result"] = "ABDICATED" };
			}
			return new JsonObject { ["result"] = "NotAllowed" };
		}

		/// <summary>DemoteGuildMemberTransaction: the leader makes an officer a member again ("OK"), else "NotAllowed".</summary>
		[Answers("GuildService/DemoteMember")]
		private JsonObject DemoteMember(Call call)
		{
			JsonObject guild = PlayerGuild(call);
			JsonObject member = Target(call, guild);
			if (Protocol.Text(member, "Role") != "OFFICER" || MyRole(call, guild) != "MASTER")
			{
				return new JsonObject { ["result"] = "NotAllowed" };
			}
			SetRole(guild, member, "MEMBER");
			return new JsonObject { ["result"] = "OK" };
		}

		/// <summary>
		/// KickGuildMemberTransaction: a leader or officer puts a member out, and the leader an officer too ("OK"), else
		/// "NotAllowed".
		/// </summary>
		[Answers("GuildService/KickMember")]
		private JsonObject KickMember(Call call)
		{
			JsonObject guild = PlayerGuild(call);
			JsonObject member = Target(call, guild);
			string role = Protocol.Text(member, "Role");
			string myRole = MyRole(call, guild);
			if (!(role == "MEMBER" && myRole == "OFFICER") && !((role == "MEMBER" || role == "OFFICER") && myRole == "MASTER"))
			{
				return new JsonObject { ["result"] = "NotAllowed" };
			}
			Roster(guild).Remove(member);
			SetMembership(Protocol.Text(member, "PlayerId"), null, null);
			return new JsonObject { ["result"] = "OK" };
		}

		/// <summary>The request leaves the guild's list and the requester's sent requests (Player.GuildInviteSent).</summary>
		private void DropRequest(JsonObject guild, JsonObject request)
		{
			if (request == null)
			{
				return;
			}
			PendingInvites(guild).Remove(request);
			JsonArray sent = (m_Store.PlayerState(Protocol.Text(request, "PlayerId"))?["player"] as JsonObject)?["GuildInviteSent"] as JsonArray;
			JsonNode mark = sent?.FirstOrDefault(g => g?.ToString() == Protocol.Text(guild, "Id"));
			sent?.Remove(mark);
		}

		/// <summary>The roster entry of the player the call names (its playerId), or null.</summary>
		private static JsonObject Target(Call call, JsonObject guild)
		{
			return guild == null ? null : Member(Roster(guild), Protocol.Text(call.Args, "playerId"));
		}

		private void SetRole(JsonObject guild, JsonObject member, string role)
		{
			member["Role"] = role;
			SetMembership(Protocol.Text(member, "PlayerId"), guild, role);
		}

		/// <summary>
		/// EditGuildTransaction: a leader or officer changes the guild's description, join policy, sigil and required
		/// honor ("OK"; the name stays), else "NotAllowed".
		/// </summary>
		[Answers("GuildService/EditGuild")]
		private JsonObject EditGuild(Call call)
		{
			JsonObject guild = PlayerGuild(call);
			if (guild == null || MyRole(call, guild) == "MEMBER")
			{
				return new JsonObject { ["result"] = "NotAllowed" };
			}
			guild["Description"] = Protocol.Text(call.Args, "description");
			guild["JoinPolicy"] = Protocol.Text(call.Args, "joinPolicy");
			guild["HeraldShapeChoice"] = Protocol.Text(call.Args, "heraldShape");
			guild["HeraldColorChoice"] = Protocol.Text(call.Args, "heraldColor");
			guild["HeraldForegoundColorChoice"] = Protocol.Text(call.Args, "heraldForegroundColor");
			guild["MinTrophies"] = Number(call.Args, "minTrophies");
			foreach (JsonObject member in Roster(guild).OfType<JsonObject>())
			{
				SetMembership(Protocol.Text(member, "PlayerId"), guild, Protocol.Text(member, "Role"));
			}
			return new JsonObject { ["result"] = "OK" };
		}

		/// <summary>EditGuildMOTDTransaction: a leader or officer sets the guild's message of the day.</summary>
		[Answers("GuildService/EditGuildMOTD")]
		private JsonObject EditGuildMOTD(Call call)
		{
			JsonObject guild = PlayerGuild(call);
			if (guild == null || MyRole(call, guild) == "MEMBER")
			{
				return Error(ERROR_OPERATION_FAILED, "Only a leader or officer sets the message", false);
			}
			guild["MOTD"] = Protocol.Text(call.Args, "newMOTD");
			return new JsonObject();
		}

		/// <summary>Guilds the leaderboard lists at its top, and its neighbours on each side of the player's guild.</summary>
		internal const int GUILD_LEADERBOARD_TOP = 20, GUILD_LEADERBOARD_NEIGHBORS = 2;

		/// <summary>
		/// GuildGetLeaderboardTransaction: the guilds by their members' honor, the most first: the top ("lbTop"), and the
		/// guild asked about with its neighbours ("lbNeighbors", from the zero-based rank "topNeighborRank").
		/// </summary>
		[Answers("GuildService/GetGuildLeaderboardEntries")]
		private JsonObject GetGuildLeaderboardEntries(Call call)
		{
			List<JsonObject> ranked = m_Store.Guilds.Select(g => g.Value as JsonObject).Where(g => g != null).Select(Digest)
				.OrderByDescending(d => Number(d, "TotalTrophies")).ToList();
			int rank = ranked.FindIndex(d => Protocol.Text(d, "Id") == Protocol.Text(call.Args, "guildId"));
			int first = Math.Max(0, rank - GUILD_LEADERBOARD_NEIGHBORS);
			IEnumerable<JsonObject> neighbors = rank < 0 ? Enumerable.Empty<JsonObject>() : ranked.Skip(first).Take(rank - first + GUILD_LEADERBOARD_NEIGHBORS + 1);
			return new JsonObject
			{
				["lbTop"] = new JsonArray(ranked.Take(GUILD_LEADERBOARD_TOP).Select(d => (JsonNode)d.DeepClone()).ToArray()),
				["lbNeighbors"] = new JsonArray(neighbors.Select(d => (JsonNode)d.DeepClone()).ToArray()),
				["topNeighborRank"] = first
			};
		}

		/// <summary>The heroes a member lends (roster entry's or membership's "GuildHeroes": {heroId: digest}).</summary>
		private static JsonObject LentHeroes(JsonObject holder)
		{
			if (!(holder["GuildHeroes"] is JsonObject))
			{
				holder["GuildHeroes"] = new JsonObject();
			}
			return (JsonObject)holder["GuildHeroes"];
		}

		/// <summary>
		/// GuildHeroStoreTransaction: the member lends one of their heroes to the guild: its digest (GuildHeroDigest's keys)
		/// joins their roster entry, where guild mates find it, and their membership.
		/// </summary>
		[Answers("GuildService/StoreGuildHero")]
		private JsonObject StoreGuildHero(Call call)
		{
			JsonObject guild = PlayerGuild(call);
			string heroId = Protocol.Text(call.Args, "heroId");
			JsonObject hero = (call.Player["Heroes"] as JsonObject)?[heroId] as JsonObject;
			JsonObject member = guild == null ? null : Member(Roster(guild), Protocol.Text(call.Account, "PlatformUserId"));
			if (hero == null || member == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No hero " + heroId + " to lend", false);
			}
			JsonObject stats = (hero["PersistentData"] as JsonObject)?["Statistics"] as JsonObject ?? new JsonObject();
			JsonObject digest = new JsonObject
			{
				["Name"] = hero["Name"]?.DeepClone(),
				["HeroName"] = Protocol.Text(stats, "CustomName"),
				["OwnerId"] = Protocol.Text(call.Account, "PlatformUserId"),
				["OwnerName"] = Protocol.Text(call.Account, "ScreenName"),
				["HairType"] = Number(stats, "HairType"),
				["XP"] = Number(stats, "XP"),
				["EquipmentLevel"] = Number(stats, "EquipmentLevel"),
				["EvolveLevel"] = Number(stats, "EvolveLevel"),
				["Traits"] = stats["Traits"]?.DeepClone() ?? new JsonObject(),
				["StorageTime"] = call.Now / 1000,
				["LastUsageTime"] = 0,
				["Usages"] = 0
			};
			LentHeroes(member)[heroId] = digest;
			LentHeroes(call.Player["GuildMembership"] as JsonObject ?? new JsonObject())[heroId] = digest.DeepClone();
			return new JsonObject();
		}

		/// <summary>
		/// GuildHeroHireTransaction (AttackPopup.SetGuildLeader): the player hires a guild mate's lent hero, paying its
		/// rental cost as the client did (GuildHeroDigest.RentalCost: its level over RentalHeroLevelMax, times RentalCoinBase
		/// and RentCostMod, rounded up). The hire counts on the lent hero's digest (Usages, LastUsageTime) and its fee waits
		/// there ("Fees") for the owner's collect; the hero joins the player's TransientHeroes for MaxHireTime seconds and one
		/// fight. A hero hired past GlobalGuildRentals, within GuildRentalCooldown of its last hire, the player's own or
		/// not lent, or too few coins, is refused.
		/// </summary>
		[Answers("GuildService/HireGuildHero")]
		private JsonObject HireGuildHero(Call call)
		{
			string heroId = Protocol.Text(call.Args, "heroId");
			string playerId = Protocol.Text(call.Account, "PlatformUserId");
			JsonObject guild = PlayerGuild(call);
			JsonObject owner = guild == null ? null : Roster(guild).OfType<JsonObject>().FirstOrDefault(m => LentHeroes(m)[heroId] is JsonObject);
			JsonObject digest = owner == null ? null : (JsonObject)LentHeroes(owner)[heroId];
			JsonObject tuning = Templates.Component("e_master_tuning", "MasterTuning") ?? new JsonObject();
			double seconds = call.Now / 1000;
			if (digest == null || Protocol.Text(owner, "PlayerId") == playerId || Number(digest, "Usages") > Number(tuning, "GlobalGuildRentals")
				|| Number(digest, "LastUsageTime") > seconds - Number(tuning, "GuildRentalCooldown"))
			{
				return Error(ERROR_OPERATION_FAILED, "Hero " + heroId + " cannot be hired", false);
			}
			int level = 0;
			while (HeroLevelXP(level + 1) >= 0 && Number(digest, "XP") >= HeroLevelXP(level + 1))
			{
				level++;
			}
			double cost = Math.Ceiling(level / Number(tuning, "RentalHeroLevelMax") * Number(tuning, "RentalCoinBase") * Number(tuning, "RentCostMod"));
			if (Number(call.Player["Wallet"] as JsonObject, "e_resource_coin") < cost)
			{
				return Error(ERROR_OPERATION_FAILED, "Too few coins to hire " + heroId, false);
			}
			Spend(call, new Dictionary<string, double> { ["e_resource_coin"] = cost });
			digest["Usages"] = Number(digest, "Usages") + 1;
			digest["LastUsageTime"] = seconds;
			digest["Fees"] = Number(digest, "Fees") + cost;
			JsonObject lenderMembership = (m_Store.PlayerState(Protocol.Text(owner, "PlayerId"))?["player"] as JsonObject)?["GuildMembership"] as JsonObject;
			if (lenderMembership != null)
			{
				LentHeroes(lenderMembership)[heroId] = digest.DeepClone();
			}
			if (!(call.Player["TransientHeroes"] is JsonObject))
			{
				call.Player["TransientHeroes"] = new JsonObject();
			}
			JsonObject stats = new JsonObject();
			foreach (string key in new[] { "HairType", "XP", "EquipmentLevel", "EvolveLevel", "Traits" })
			{
				stats[key] = digest[key]?.DeepClone();
			}
			stats["CustomName"] = digest["HeroName"]?.DeepClone();
			call.Player["TransientHeroes"][heroId] = new JsonObject
			{
				["Name"] = digest["Name"]?.DeepClone(),
				["PersistentData"] = new JsonObject
				{
					["Statistics"] = stats,
					["Transient"] = new JsonObject { ["EndTime"] = seconds + Number(tuning, "MaxHireTime"), ["Uses"] = 1 }
				}
			};
			return new JsonObject();
		}

		/// <summary>
		/// A fight started with a hired hero (StartCombatTransaction's guildHeroId) uses it up, as Player.UseTransientHero
		/// does: one use less, and gone at none.
		/// </summary>
		internal static void UseHiredHero(Call call)
		{
			string heroId = Protocol.Text(call.Args, "guildHeroId");
			JsonObject hired = heroId == "" ? null : (call.Player["TransientHeroes"] as JsonObject)?[heroId] as JsonObject;
			JsonObject transient = (hired?["PersistentData"] as JsonObject)?["Transient"] as JsonObject;
			if (transient == null)
			{
				return;
			}
			transient["Uses"] = Number(transient, "Uses") - 1;
			if (Number(transient, "Uses") <= 0)
			{
				((JsonObject)call.Player["TransientHeroes"]).Remove(heroId);
			}
		}

		/// <summary>
		/// GuildHeroCollectTransaction: the member takes the hero back with what it earned: "overTime", the master tuning's
		/// PassiveRentalCoinBase for each full hour it stayed (at most MaxRentalTime seconds), and "hires", the fees its
		/// hires paid (HireGuildHero), kept in the wallet as the client grants them from its collect popup.
		/// </summary>
		[Answers("GuildService/RemoveGuildHero")]
		private JsonObject RemoveGuildHero(Call call)
		{
			string heroId = Protocol.Text(call.Args, "heroId");
			JsonObject guild = PlayerGuild(call);
			JsonObject member = guild == null ? null : Member(Roster(guild), Protocol.Text(call.Account, "PlatformUserId"));
			JsonObject digest = member == null ? null : LentHeroes(member)[heroId] as JsonObject;
			if (digest == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No hero " + heroId + " lent", false);
			}
			LentHeroes(member).Remove(heroId);
			(call.Player["GuildMembership"] as JsonObject)?["GuildHeroes"]?.AsObject().Remove(heroId);
			JsonObject tuning = Templates.Component("e_master_tuning", "MasterTuning") ?? new JsonObject();
			double seconds = Math.Min(Number(tuning, "MaxRentalTime"), call.Now / 1000 - Number(digest, "StorageTime"));
			double overTime = Math.Floor(Math.Max(0, seconds) / 3600) * Number(tuning, "PassiveRentalCoinBase");
			Grant(call, "e_resource_coin", overTime + Number(digest, "Fees"));
			return new JsonObject { ["overTime"] = overTime, ["hires"] = Number(digest, "Fees") };
		}
	}
}
