/*
 * Holds the client-side state of one guild and the operations on it: loadFromServerData builds
 * fields, collections and the roster from a server dictionary, and the other members then read and
 * change that state in place. Each member action (promote, demote, kick, accept an invite) stores
 * the caller's callback and queues a transaction. The matching Handle method, once called with the
 * finished transaction, updates Roster and MemberById, posts chat messages and broadcasts a
 * refresh on the Alliance channel. Guild resources live in Wallet, Inventory or LBCurrency
 * according to each resource template's Storage setting. GetResourceValue seeds missing entries
 * and applies timed regeneration through CheckEnergyTick and Tickers, and GrantResource clamps
 * writes. loadFromServerData must run first, since it creates the collections these methods use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Guild
{
    /// <summary>
    /// Compared with the local player's guild id by IsPlayerGuild, and passed to
    /// GuildLoadTransaction by RefreshGuild.
    /// </summary>
    public string GuildId;
    public string GuildName;
    /// <summary>
    /// Full member list, including SECRETMASTER members. loadFromServerData, removeMember and
    /// HandleGuildApprovalResponse keep it in step with MemberById, and both hold the same member
    /// objects, so a role change made through one is seen through the other.
    /// </summary>
    public List<GuildMember> Roster;
    public List<MemberReward> MemberRewards;
    public string GuildMOTD;

    /// <summary>
    /// Lookup by UserId over the same objects as Roster. removeMember swaps in a newly built
    /// dictionary, so code still holding the old dictionary does not see later removals.
    /// </summary>
    public Dictionary<string, GuildMember> MemberById;

    public string Herald;
    public string HeraldColorChoice;
    public string HeraldForegroundColorChoice;

    /// <summary>
    /// Named numeric counters, rebuilt from the server's Counters subtree on each load.
    /// GetCounterValue reads a name that was never set as 0.
    /// </summary>
    public Dictionary<string, double> Counters;
    public Dictionary<string, object> Maps;
    /// <summary>
    /// Storage targets chosen by a resource template's Storage value: "wallet" goes to Wallet,
    /// "inventory" to Inventory and "leaderboard" to LBCurrency. EventWallet holds per-event
    /// amounts keyed as eventKey_resourceName.
    /// </summary>
    public Wallet Wallet;
    public Wallet EventWallet;
    public Inventory Inventory;
    public Dictionary<string, double> LBCurrency;

    /// <summary>
    /// Maps each resource template id to the time of the last regeneration tick counted by
    /// CheckEnergyTick. Entries are created lazily, and the dictionary is emptied on every load.
    /// </summary>
    public Dictionary<string, double> Tickers;

    public Dictionary<string, Dictionary<string,object>> Events;

    public bool LeaderboardDirty;

    public int Level;
    public int XpInLevel;

    public string RealTimeChannel;

    public long CreatedOnDate;

    public List<GuildInvite> SentGuildInvites;
    public List<GuildMember> ReceivedGuildRequests;

    /// <summary>
    /// Role of the authenticated player. loadFromServerData assigns it only when that player's id
    /// appears in the roster; otherwise it keeps its earlier value.
    /// </summary>
    public string MyRole;

    public const string RANK_MASTER = "MASTER";
    public const string RANK_OFFICER = "OFFICER";
    public const string RANK_SECRETMASTER = "SECRETMASTER";

    /// <summary>
    /// Game time at which loadFromServerData last ran.
    /// </summary>
    public double LoadedOnDate;

    public const int MAX_LEVEL = 100;

    public string Description;
    public string Policy;
    public int TotalTrophies;

    public int RequiredTrophies;

    /// <summary>
    /// Each handler holds the callback of the most recent request of its kind, so a later request
    /// replaces it. The Handle methods do nothing while their handler is null.
    /// </summary>
    protected GuildInviteResponseHandler m_GuildInviteResponseHandler;
    protected GuildMapUnlockResponseHandler m_GuildMapUnlockResponseHandler;

    protected GuildActionResponseHandler m_GuildPromoteResponseHandler;
    protected GuildActionResponseHandler m_GuildDemoteResponseHandler;
    protected GuildActionResponseHandler m_GuildKickResponseHandler;

    /// <summary>
    /// True only when a player is loaded, has a guild, and that guild's id equals this one's. A
    /// separate Guild instance with the same id also counts.
    /// </summary>
    public bool IsPlayerGuild
    {
        get
        {
            return (GameState.Player != null) && (GameState.Player.Guild != null) && (GameState.Player.Guild.GuildId == GuildId);
        }
    }

    /// <summary>
    /// Every Broadcast method sends one update type through SendGuildUpdate, so all of them reach
    /// the same chat channel.
    /// </summary>
    public void BroadcastUpdate()
    {
        SendGuildUpdate("refresh", null);
    }


    public void BroadcastThresholdCrossed()
    {
        SendGuildUpdate("thresholdCrossed", null);
    }

    public void BroadcastMOTDUpdate(string newMOTD)
    {
        SendGuildUpdate("updateMOTD", newMOTD);
    }

    public void BroadcastHeraldUpdate(string newHerald)
    {
        SendGuildUpdate("updateHerald", newHerald);
    }

    /// <summary>
    /// Besides the update, posts a chat message that names the authenticated player's screen name.
    /// </summary>
    public void BroadcastMapUnlock()
    {
        SendGuildUpdate("mapUnlock", null);
        SendSystemMessage(JB.LocWithParams("chat_brag_portal_opened", Hash.Create(
            "screenName", GameState.Authentication.ScreenName
        )));
    }

    /// <summary>
    /// Looks the channel up by the fixed name Alliance on each call.
    /// </summary>
    public void SendGuildUpdate(string type, string updateParam)
    {
        ServiceLocator.Chat.SendGuildUpdateToChannel(ServiceLocator.Chat.ChatConfiguration.ChannelByName["Alliance"], type, updateParam);
    }

    /// <summary>
    /// demote, kick and quit set IsOfficerOnly to true. The other messages use the default of
    /// false.
    /// </summary>
    public void SendSystemMessage(string message, bool IsOfficerOnly = false)
    {
        ServiceLocator.Chat.SendSystemMessageToChannel(
            ServiceLocator.Chat.ChatConfiguration.ChannelByName["Alliance"],
            message,
            IsOfficerOnly
        );
    }

    /// <summary>
    /// Returns "Unknown" for an id missing from MemberById or mapped to null. getMemberRole instead
    /// scans Roster and returns "NONE".
    /// </summary>
    public string GetRankForPlayer(string userId)
    {
        string rank = "Unknown";

        if (MemberById.ContainsKey(userId))
        {
            GuildMember member = MemberById[userId];
            if (member != null)
            {
                rank = member.Role;
            }
        }

        return rank;
    }

    /// <summary>
    /// Scalar fields are overwritten only when their key is present, except MOTD and Description,
    /// which fall back to empty strings. Every collection and wallet is created anew on each call,
    /// so local counters, regeneration tickers, inventory entries and leaderboard currency are
    /// dropped on a reload.
    /// </summary>
    public void loadFromServerData(Dictionary<string, object> data, Dictionary<string, object> rawRosterData = null)
    {
        if (data.ContainsKey("Id"))
        {
            GuildId = data["Id"] as string;
        }

        if (data.ContainsKey("Name"))
        {
            GuildName = data["Name"] as string;
        }

        if (data.ContainsKey("MOTD"))
        {
            GuildMOTD = data["MOTD"] as string;
        }
        else
        {
            GuildMOTD = string.Empty;
        }

        if (data.ContainsKey("Description"))
        {
            Description = data["Description"] as string;
        }
        else
        {
            Description = string.Empty;
        }

        if (data.ContainsKey("JoinPolicy"))
        {
            Policy = data["JoinPolicy"] as string;
        }

        if (data.ContainsKey("HeraldShapeChoice"))
        {
            Herald = data["HeraldShapeChoice"] as string;
        }

        if (data.ContainsKey("HeraldColorChoice"))
        {
            HeraldColorChoice = data["HeraldColorChoice"] as string;
        }

        if (data.ContainsKey("HeraldForegoundColorChoice"))
        {
            HeraldForegroundColorChoice = data["HeraldForegoundColorChoice"] as string;
        }

        // Numbers go through Convert, so the server may send any type Convert accepts, such as
        // long or double. Convert.ToInt32 rounds a fractional double, e.g. 12.6 becomes 13.
        if (data.ContainsKey("MinTrophies"))
        {
            RequiredTrophies = Convert.ToInt32(data["MinTrophies"]);
        }

        if (data.ContainsKey("Level"))
        {
            Level = Convert.ToInt32(data["Level"]);
        }

        if (data.ContainsKey("TotalTrophies"))
        {
            TotalTrophies = Convert.ToInt32(data["TotalTrophies"]);
        }

        if (data.ContainsKey("ChatChannel"))
        {
            RealTimeChannel = data["ChatChannel"] as string;
        }

        if (data.ContainsKey("CreatedOn"))
        {
            CreatedOnDate = Convert.ToInt64(data["CreatedOn"]);
        }

        // A new Wallet is created even when the key is absent, so later reads find an empty store
        // rather than null.
        Wallet = new Wallet();
        if (data.ContainsKey("Wallet"))
        {
            Wallet.loadFromServerData(data.GetSubtree("Wallet"));
        }

        EventWallet = new Wallet();
        // An explicit null EventWallet value is skipped as well, which leaves the new wallet
        // empty.
        if (data.ContainsKey("EventWallet") && data["EventWallet"] != null)
        {
            EventWallet.loadFromServerData(data.GetSubtree("EventWallet"));
        }

        // Inventory always starts empty here. Entries appear only when GetResourceValue or
        // _setResourceRaw touch an inventory resource.
        Inventory = new Inventory();

        Counters = new Dictionary<string, double>();
        // A missing Counters subtree leaves the dictionary empty. Each present value is converted
        // to double.
        Dictionary<string, object> serverCounters = data.GetSubtree("Counters");
        if (serverCounters != null)
        {
            foreach (KeyValuePair<string, object> pair in serverCounters)
            {
                Counters.Add(pair.Key, Convert.ToDouble(pair.Value));
            }
        }

        Tickers = new Dictionary<string, double>();

        LoadedOnDate = ServiceLocator.time.gameTime;

        Roster = new List<GuildMember>();
        MemberById = new Dictionary<string, GuildMember>();
        LBCurrency = new Dictionary<string, double>();

        // Builds Roster and MemberById together from the server list. A repeated UserId appears
        // twice in Roster, but only the later entry stays in MemberById.
        if (data.ContainsKey("Roster"))
        {
            List<object> serverRoster = data["Roster"] as List<object>;
            for (int i = 0; i < serverRoster.Count; i++)
            {
                Dictionary<string, object> memberData = serverRoster[i] as Dictionary<string, object>;
                GuildMember m = new GuildMember();
                m.loadFromServerObject(memberData);
                Roster.Add(m);

                // Records the local player's role during the scan, so MyRole matches the roster
                // just loaded.
                if (m.UserId == GameState.Authentication.PlatformUserId)
                {
                    MyRole = m.Role;
                }

                MemberById[m.UserId] = m;
            }
        }

        ReceivedGuildRequests = new List<GuildMember>();

        // Pending join requests become GuildMember objects in ReceivedGuildRequests. Null entries
        // are skipped.
        if (data.ContainsKey("PendingInvites"))
        {
            List<object> serverRequestData = data["PendingInvites"] as List<object>;

            foreach (Dictionary<string, object> requestData in serverRequestData)
            {
                if (requestData != null)
                {
                    GuildMember newRequest = new GuildMember();
                    newRequest.loadFromServerObject(requestData);
                    ReceivedGuildRequests.Add(newRequest);
                }
            }
        }

        // Optional social data keyed by user id is merged into members already loaded, so this
        // step must follow the roster loop. Ids outside the roster and values that are not
        // dictionaries are ignored.
        if (rawRosterData != null)
        {
            foreach (var memberPair in rawRosterData)
            {
                var socialData = memberPair.Value as Dictionary<string, object>;

                if (socialData != null)
                {
                    var userId = memberPair.Key;

                    if (MemberById.ContainsKey(userId))
                    {
                        var social = new PlayerSocial();
                        social.loadFromServerData(socialData);

                        var member = MemberById[userId];
                        member.MergeSocial(social);
                    }
                }
            }
        }
    }

    public void liveUpdateMyPerformance(string resourceCurrency, double delta)
    {
        if (MemberById != null && MemberById.ContainsKey(GameState.Authentication.PlatformUserId))
        {
            GuildMember member = MemberById[GameState.Authentication.PlatformUserId];
        }   
    }

    /// <summary>
    /// Copies each entry into Events, storing null when a value is not a dictionary. Dictionary.Add
    /// throws on a key that is already present.
    /// </summary>
    protected void initEvents(Dictionary<string, object> EventsInfo)
    {
        if (EventsInfo != null)
        {
            foreach (KeyValuePair<string, object> pair in EventsInfo)
            {
                string eventKey = pair.Key;
                Dictionary<string, object> eventData = pair.Value as Dictionary<string, object>;
                Events.Add(eventKey, eventData);
            }
        }
    }

    /// <summary>
    /// Builds a new list on each read, leaving out SECRETMASTER members, ordered from highest to
    /// lowest trophy count.
    /// </summary>
    public List<GuildMember> SortedMembers
    {
        get
        {
            List<GuildMember> members = new List<GuildMember>();
            foreach (GuildMember member in Roster)
            {
                if (member.Role != RANK_SECRETMASTER)
                {
                    members.Add(member);
                }
            }

            members.Sort(new Comparison<GuildMember>(SortMembersByTrophies));
            return members;
        }
    }

    /// <summary>
    /// Sorts in descending order: with a at 120 and b at 80, 80.CompareTo(120) is negative, so a
    /// comes first. Equal ids return 0 at once. List.Sort is not stable, so members with equal
    /// trophy counts can come out in any order.
    /// </summary>
    public int SortMembersByTrophies(GuildMember a, GuildMember b)
    {
        if (a.UserId == b.UserId)
        {
            return 0;
        }

        return b.TrophyCount.CompareTo(a.TrophyCount);
    }

    /// <summary>
    /// The loaded result arrives through OnGuildRefreshed, which replaces the player's guild
    /// reference with the loaded object instead of updating this one.
    /// </summary>
    public void RefreshGuild()
    {
        GuildLoadTransaction glt = new GuildLoadTransaction(GuildId);
        glt.SuccessCallback = OnGuildRefreshed;
        glt.queue();
    }

    /// <summary>
    /// Does nothing if no guild was loaded. Otherwise it notifies the guild service, swaps in the
    /// loaded guild, and stores the refresh time in seconds (e.g. 1500000 projected ms gives 1500).
    /// It then reschedules local notifications.
    /// </summary>
    public void OnGuildRefreshed(BaseTransaction transaction)
    {
        GuildLoadTransaction glt = transaction as GuildLoadTransaction;
        if (glt.GuildLoaded != null)
        {
            ServiceLocator.Guilds.OnGuildStateUpdated();

            GameState.Player.Guild = glt.GuildLoaded;
            ServiceLocator.Guilds.MembersUpdateTimestamp = ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d;
            ServiceLocator.LocalNotifManager.ScheduleAllNotifs();
        }
    }

    /// <summary>
    /// Read through GetResourceValue, so the read may seed the store with the resource's initial
    /// value. The cast truncates, e.g. 24.9 becomes 24.
    /// </summary>
    public int GetCapacity()
    {
        return (int)GetResourceValue("e_resource_guild_capacity");
    }

    public double GetCounterValue(string name)
    {
        return GetCounterValue(name, 0);
    }

    /// <summary>
    /// Returns defaultValue when the counter was never set.
    /// </summary>
    public double GetCounterValue(string name, double defaultValue)
    {
        double rVal = defaultValue;
        if (Counters.ContainsKey(name))
        {
            rVal = Counters[name];
        }
        return rVal;
    }

    public void SetCounterValue(string name, double counterVal)
    {
        Counters[name] = counterVal;
    }

    public void incrementCounter(string counterName)
    {
        incrementCounter(counterName, 1);
    }

    /// <summary>
    /// A missing counter is created at 0 before the add, so a first increment by 1 yields 1. A
    /// negative amount decrements.
    /// </summary>
    public void incrementCounter(string counterName, double amount)
    {
        if (!Counters.ContainsKey(counterName))
        {
            Counters[counterName] = 0;
        }
        Counters[counterName] += amount;

    }

    /// <summary>
    /// Full once Roster.Count reaches capacity, e.g. 30 members with capacity 30. Roster here
    /// includes SECRETMASTER members, unlike SortedMembers.
    /// </summary>
    public bool IsFull()
    {
        return (Roster.Count >= GetCapacity());
    }

    /// <summary>
    /// Updates every roster entry with a matching id. MemberById shares these objects, so it sees
    /// the change too.
    /// </summary>
    protected void setMemberRole(string playerId, string newRole)
    {
        foreach (GuildMember member in Roster)
        {
            if (member.UserId == playerId)
            {
                member.Role = newRole;
            }
        }
    }

    /// <summary>
    /// Returns "NONE" when no member matches. If an id repeats, the last match wins.
    /// </summary>
    public string getMemberRole(string playerId)
    {
        string role = "NONE";
        foreach (GuildMember member in Roster)
        {
            if (member.UserId == playerId)
            {
                role = member.Role;
            }
        }
        return role;
    }

    /// <summary>
    /// Returns null when no member matches. With duplicate ids, the last match is returned.
    /// </summary>
    public GuildMember GetGuildMember(string playerId)
    {
        GuildMember foundMember = null;
        foreach (GuildMember member in Roster)
        {
            if (member.UserId == playerId)
            {
                foundMember = member;
            }
        }
        return foundMember;
    }

    /// <summary>
    /// Builds a new list and dictionary and swaps them in, so Roster is never changed while it is
    /// being enumerated. Removing an unknown id just rebuilds the same contents.
    /// </summary>
    public void removeMember(string playerId)
    {
        Dictionary<string, GuildMember> rosterById = new Dictionary<string, GuildMember>();
        List<GuildMember> newRoster = new List<GuildMember>();
        foreach (GuildMember member in Roster)
        {
            if (member.UserId != playerId)
            {
                newRoster.Add(member);
                rosterById[member.UserId] = member;
            }
        }
        MemberById = rosterById;
        Roster = newRoster;
    }

    /// <summary>
    /// Runs only when promoteMember registered a callback. The role moves one step, MEMBER to
    /// OFFICER or OFFICER to MASTER. Any other current role leaves newRole as MEMBER.
    /// </summary>
    public void HandleGuildPromoteResponse(PromoteGuildMemberTransaction transaction)
    {
        if (m_GuildPromoteResponseHandler != null)
        {
            string currentRole = getMemberRole(transaction.Member.UserId);
            string newRole = "MEMBER";
            if (currentRole == "MEMBER")
            {
                newRole = RANK_OFFICER;

                SendSystemMessage(
                    JB.LocWithParams("guild_member_promoted_officer", Hash.Create("screenName", transaction.Member.ScreenName)));
            } 

            if (currentRole == RANK_OFFICER)
            {
                newRole = RANK_MASTER;

                SendSystemMessage(
                    JB.LocWithParams("guild_member_promoted_leader", Hash.Create("screenName", transaction.Member.ScreenName)));

            }

            // OK applies newRole to the target. ABDICATED also sets the local player to OFFICER
            // before applying newRole. Other results change nothing locally, but the callback
            // still receives them.
            if (transaction.Result == "OK")
            {
                setMemberRole(transaction.Member.UserId, newRole);
                BroadcastUpdate();
            }
            else if (transaction.Result == "ABDICATED")
            {
                setMemberRole(GameState.Authentication.PlatformUserId, RANK_OFFICER);
                setMemberRole(transaction.Member.UserId, newRole);
                BroadcastUpdate();
            }

            m_GuildPromoteResponseHandler(transaction.Member, transaction.Result);
        }
    }

    /// <summary>
    /// Runs only when demoteMember registered a callback; the target's new role is MEMBER. On OK,
    /// an officer-only message names both the acting player and the target.
    /// </summary>
    public void HandleGuildDemoteResponse(DemoteGuildMemberTransaction transaction)
    {
        if (m_GuildDemoteResponseHandler != null)
        {
            string currentRole = getMemberRole(transaction.Member.UserId);
            string newRole = "MEMBER";
            if (currentRole == RANK_OFFICER)
            {
                newRole = "MEMBER";
            }

            if (transaction.Result == "OK")
            {                
                SendSystemMessage(
                    JB.LocWithParams("guild_member_demoted", 
                    Hash.Create("actor", GameState.Player.ScreenName, "screenName", transaction.Member.ScreenName)),
                true);

                setMemberRole(transaction.Member.UserId, newRole);
                BroadcastUpdate();
            }

            m_GuildDemoteResponseHandler(transaction.Member, transaction.Result);
        }
    }

    /// <summary>
    /// On OK, posts an officer-only message, removes the member from both Roster and MemberById,
    /// and broadcasts a refresh. The callback receives every result.
    /// </summary>
    public void HandleGuildKickResponse(KickGuildMemberTransaction transaction)
    {
        if (m_GuildKickResponseHandler != null)
        {
            if (transaction.Result == "OK")
            {
                SendSystemMessage(
                    JB.LocWithParams("guild_member_kicked", 
                    Hash.Create("actor", GameState.Player.ScreenName, "screenName", transaction.Member.ScreenName)),
                true);

                removeMember(transaction.Member.UserId);
                BroadcastUpdate();
            }

            m_GuildKickResponseHandler(transaction.Member, transaction.Result);
        }
    }

    /// <summary>
    /// AlreadyAccepted is treated like OK for local state, so the requester still moves from
    /// ReceivedGuildRequests into the roster as a MEMBER. Only OK posts the chat announcement.
    /// </summary>
    public void HandleGuildApprovalResponse(ApproveGuildInviteTransaction transaction)
    {
        if (m_GuildInviteResponseHandler != null)
        {
            if (transaction.Result == "OK" || transaction.Result == "AlreadyAccepted")
            {
                transaction.Invite.Role = "MEMBER";

                if (transaction.Result == "OK")
                {
                    SendSystemMessage(
                        JB.LocWithParams("guild_member_added", Hash.Create("screenName", transaction.Invite.ScreenName)));
                }

                MemberById[transaction.Invite.UserId] = transaction.Invite;
                Roster.Add(transaction.Invite);
                removeInvite(transaction.Invite);
                
                BroadcastUpdate();
            }

            m_GuildInviteResponseHandler(transaction.Invite, transaction.Result);
        }
    }


    /// <summary>
    /// Removes every request whose UserId matches by building a new list, so the current list is
    /// never changed during iteration.
    /// </summary>
    public void removeInvite(GuildMember invite)
    {
        List<GuildMember> newList = new List<GuildMember>();
        foreach (GuildMember member in ReceivedGuildRequests)
        {
            if (member.UserId != invite.UserId)
            {
                newList.Add(member);
            }
        }
        ReceivedGuildRequests = newList;
    }

    /// <summary>
    /// The officer-only message uses the player's screen name and goes out first. Local guild state
    /// is then cleared at once, before the leave transaction has any outcome.
    /// </summary>
    public void Quit()
    {
        SendSystemMessage(
            JB.LocWithParams("guild_member_left", Hash.Create("actor", GameState.Player.ScreenName)),
            true);

        GameState.Player.Guild = null;
        GameState.Player.TransientHeroes = new Dictionary<string, EntityPersistentData>();
        LeaveGuildTransaction trx = new LeaveGuildTransaction();
        trx.queue();
    }

    /// <summary>
    /// The callback is stored before queuing so that HandleGuildPromoteResponse can reach it.
    /// demoteMember, kickMember and acceptInvite follow the same pattern.
    /// </summary>
    public void promoteMember(GuildMember member, GuildActionResponseHandler callback)
    {
        m_GuildPromoteResponseHandler = callback;
        PromoteGuildMemberTransaction promoteTrx = new PromoteGuildMemberTransaction(member);
        promoteTrx.queue();
    }
    public void demoteMember(GuildMember member, GuildActionResponseHandler callback)
    {
        m_GuildDemoteResponseHandler = callback;
        DemoteGuildMemberTransaction demoteTrx = new DemoteGuildMemberTransaction(member);
        demoteTrx.queue();
    }

    public void kickMember(GuildMember member, GuildActionResponseHandler callback)
    {
        m_GuildKickResponseHandler = callback;
        KickGuildMemberTransaction kickTrx = new KickGuildMemberTransaction(member);
        kickTrx.queue();
    }

    public void acceptInvite(GuildMember invite, GuildInviteResponseHandler callback)
    {
        m_GuildInviteResponseHandler = callback;
        ApproveGuildInviteTransaction inviteTrx = new ApproveGuildInviteTransaction(invite);
        inviteTrx.queue();
    }

    /// <summary>
    /// Has no callback: the request is removed locally and a refresh broadcast right after queuing,
    /// without waiting for the server.
    /// </summary>
    public void declineInvite(GuildMember invite)
    {
        DeclineGuildInviteTransaction inviteTrx = new DeclineGuildInviteTransaction(invite);
        inviteTrx.queue();

        removeInvite(invite);
        BroadcastUpdate();
    }

    /// <summary>
    /// Adds amount to the current value, read through GetResourceValue so regeneration applies
    /// first, rounds the sum, then clamps it. The ceiling is the smaller of MaxQuantity and
    /// MaxQuantityResource's value. The floor is the larger of MinQuantity and
    /// MinQuantityResource's value and is applied last, so it wins if it exceeds the ceiling.
    /// Example: value 7, amount 5.4 and MaxQuantity 10 give Round(12.4) = 12, clamped to 10.
    /// </summary>
    public void GrantResource(string resourceName, double amount)
    {
        GameObject resourceTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(resourceName, false);
        if (resourceTemplate != null)
        {
            ResourceComponent rawResource = resourceTemplate.GetComponent<ResourceComponent>();
            if (rawResource != null)
            {
                double value = GetResourceValue(resourceName);
                double newValue = Math.Round(amount + value);
                double max = rawResource.MaxQuantity;
                if (!String.IsNullOrEmpty(rawResource.MaxQuantityResource))
                {
                    double rMax = GetResourceValue(rawResource.MaxQuantityResource);
                    if (rMax < max) max = rMax;
                }

                double min = rawResource.MinQuantity;
                if (!String.IsNullOrEmpty(rawResource.MinQuantityResource))
                {
                    double rMin = GetResourceValue(rawResource.MinQuantityResource);
                    if (rMin > min) min = rMin;
                }

                if (newValue > max)
                {
                    newValue = max;
                }

                if (newValue < min)
                {
                    newValue = min;
                }
                _setResourceRaw(rawResource, newValue);
            }
        }
    }

    /// <summary>
    /// Writes to the store named by config.Storage, keyed by the template's entity template id.
    /// Inventory entries are created on first write, and an unrecognised Storage value writes
    /// nothing.
    /// </summary>
    protected void _setResourceRaw(ResourceComponent config, double value)
    {
        if (config.Storage == "wallet")
        {
            Wallet.Values[config.gameObject.GetEntityTemplateId()] = value;
        }
        else if (config.Storage == "inventory")
        {
            if (Inventory.Values.ContainsKey(config.gameObject.GetEntityTemplateId()))
            {
                GameLog.info("Adding to Guild inventory: " + config.gameObject.GetEntityTemplateId());
                Inventory.Values[config.gameObject.GetEntityTemplateId()].Quantity = value;
            }
            else 
            {
                GameLog.info("Adding to Guild inventory: " + config.gameObject.GetEntityTemplateId());
                InventoryItem newItem = new InventoryItem();
                newItem.Resource = config.gameObject.GetEntityTemplateId();
                newItem.Quantity = value;
                Inventory.Values[config.gameObject.GetEntityTemplateId()] = newItem;
            }
            
        }
        else if (config.Storage == "leaderboard")
        {
            LBCurrency[config.gameObject.GetEntityTemplateId()] = value;
        }
    }

    public double GetResourceValue(string name)
    {
        return GetResourceValue(name, true);
    }

    /// <summary>
    /// Reading has side effects. A wallet or inventory resource with no entry is seeded with its
    /// initial value, and a regenerating resource may gain ticks that CheckEnergyTick writes back.
    /// Leaderboard resources are not seeded and read 0 until set. A missing template or component
    /// logs a fatal message and returns 0.
    /// </summary>
    public double GetResourceValue(string name, bool checkRegen)
    {
        double rValue = 0;
        GameObject resourceTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(name, false);
        if (resourceTemplate != null)
        {
            ResourceComponent rawResource = resourceTemplate.GetComponent<ResourceComponent>();
            if (rawResource != null)
            {
                double value = 0;

                if (rawResource.Storage == "wallet")
                {
                    if (!Wallet.Values.ContainsKey(name))
                    {
                        Wallet.Values[name] = rawResource.getInitialValue();
                    }
                    value = Wallet.Values[name];
                }
                else if (rawResource.Storage == "inventory")
                {
                    value = 0;
                    if (Inventory.Values.ContainsKey(name))
                    {
                        value = Inventory.Values[name].Quantity;
                    }
                    else
                    {
                        InventoryItem newItem = new InventoryItem();
                        newItem.Resource = name;
                        newItem.Quantity = rawResource.getInitialValue();
                        Inventory.Values[name] = newItem;
                        value = Inventory.Values[name].Quantity;
                    }
                }
                else if (rawResource.Storage == "leaderboard")
                {
                    value = 0;
                    if (LBCurrency.ContainsKey(name))
                    {
                        value = LBCurrency[name];
                    }
                }
                else
                {
                    GameLog.fatal("Unknown storage value wallet value for " + name + " : " + rawResource.Storage);
                }

                // The tick check receives the value truncated to int, e.g. 4.7 counts as 4.
                if (rawResource.Regen)
                {
                    value += CheckEnergyTick(Convert.ToInt32(value), rawResource);
                }

                rValue = value;
            }
            else
            {
                GameLog.fatal(name + " had no resource configuration to check");
            }
        }
        else
        {
            GameLog.fatal("Couldn't find a resource identified by " + name);
        }

        return rValue;
    }

    /// <summary>
    /// Floors the sum and never stores less than 0. A premium resource whose sum would go negative
    /// is left unchanged and 0 is returned. Otherwise it returns the change actually stored: value
    /// 3 with amount -5 stores 0 and returns -3. A missing template or component returns 0 without
    /// writing.
    /// </summary>
    public double GrantEventResource(string resourceName, string eventKey, double amount)
    {
        GameObject resourceTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(resourceName, false);
        if (resourceTemplate != null)
        {
            ResourceComponent rawResource = resourceTemplate.GetComponent<ResourceComponent>();
            if (rawResource != null)
            {
                double value = GetEventResourceValue(resourceName, eventKey);

                double newValue = Math.Floor(amount + value);
                if (newValue < 0)
                {
                    newValue = 0;
                    if (rawResource.Premium)
                    {//can't subtract premium resources this way
                        return 0;
                    }
                }

                // Keys join event and resource name with an underscore, e.g. "e1" and "gold" give
                // "e1_gold".
                EventWallet.Values[eventKey+"_"+resourceName] = newValue;

                return (newValue - value);
            }
        }
        return 0;
    }

    /// <summary>
    /// A missing entry is seeded with the resource's initial value, so reading also writes. Event
    /// amounts get no regeneration.
    /// </summary>
    public double GetEventResourceValue(string name, string eventKey)
    {
        double rValue = 0;
        GameObject resourceTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(name, false);
        if (resourceTemplate != null)
        {
            ResourceComponent rawResource = resourceTemplate.GetComponent<ResourceComponent>();
            if (rawResource != null)
            {
                double value = 0;


                if (!EventWallet.Values.ContainsKey(eventKey+"_"+name))
                {
                    EventWallet.Values[eventKey + "_" + name] = rawResource.getInitialValue();
                }
                value = EventWallet.Values[eventKey+"_"+name];

                rValue = value;
            }
            else
            {
                GameLog.fatal(name + " had no resource configuration to check");
            }
        }
        else
        {
            GameLog.fatal("Couldn't find a resource identified by " + name);
        }

        return rValue;
    }

    /// <summary>
    /// Returns -1 when the name has no template or no ResourceComponent.
    /// </summary>
    public int GetMaxValue(string name)
    {
        int rValue = -1;
        GameObject resourceTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(name, false);
        if (resourceTemplate != null)
        {
            ResourceComponent rawResource = resourceTemplate.GetComponent<ResourceComponent>();
            if (rawResource != null)
            {
                return GetMaxValue(rawResource);
            }
        }

        return rValue;
    }

    /// <summary>
    /// Starts from MaxQuantity and lowers it to MaxQuantityResource's value when that is smaller,
    /// e.g. MaxQuantity 50 with the linked resource at 30 gives 30.
    /// </summary>
    public int GetMaxValue(ResourceComponent rc)
    {
        int rValue = -1;
        
        rValue = rc.MaxQuantity;

        if (!String.IsNullOrEmpty(rc.MaxQuantityResource))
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
    /// Credits one point for each whole regen period since the resource's ticker time, up to a cap.
    /// The cap is GetMaxValue unless RegenUpTo is set to something other than -1. The first call
    /// for a resource only starts its ticker at now and yields 0.
    /// </summary>
    protected int CheckEnergyTick(int currentValue, ResourceComponent rc)
    {
        double now = ServiceLocator.time.gameTime;
        int rMax = GetMaxValue(rc);
        if (rc.RegenUpTo != -1)
        {
            rMax = rc.RegenUpTo;
        }
        // At or above the cap, no ticker is created or moved, so an existing ticker keeps its old
        // time while the resource is full.
        if (currentValue >= rMax)
        {
            return 0;
        }

        int duration = GetEffectiveRegenRate(rc);

        if (!Tickers.ContainsKey(rc.gameObject.GetEntityTemplateId()))
        {
            Tickers[rc.gameObject.GetEntityTemplateId()] = now;
        }

        int rPoints = 0;

        double tickerValue = Tickers[rc.gameObject.GetEntityTemplateId()];
        double newTicker = tickerValue;
        // Example: duration 1000, ticker 0, now 3500, current 2, cap 10. The loop credits 3 points
        // and advances the ticker to 3000, keeping 500 of partial progress. With a cap of 3, it
        // stops after 1 point with the ticker at 1000.
        if (tickerValue + duration < now)
        {
            while (newTicker + duration < now)
            {
                rPoints += 1;
                newTicker += duration;
                if (rPoints + currentValue >= rMax) break;
            }
        }

        if (rPoints > 0)
        {
            // If the loop stopped at the cap with more than a full period still unused, the ticker
            // jumps to now so that time is not banked. Otherwise the advanced ticker keeps the
            // partial period. In the capped example, 3500 - 1000 > 1000, so the ticker becomes
            // 3500.
            if (now > newTicker && (now - newTicker) > duration)
            {
                Tickers[rc.gameObject.GetEntityTemplateId()] = now;
            }
            else
            {
                Tickers[rc.gameObject.GetEntityTemplateId()] = newTicker;
            }
            
            // The new total is stored here, and the caller adds the same points to the value it
            // returns.
            _setResourceRaw(rc, rPoints + currentValue);
        }

        return rPoints;
    }

    /// <summary>
    /// Returns -1 and logs a warning when the template or component is missing. The component
    /// overload instead yields -1000 for a resource that does not regenerate.
    /// </summary>
    public int GetEffectiveRegenRate(string name)
    {
        int rVal = -1;
        GameObject resourceTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(name, false);
        if (resourceTemplate != null)
        {
            ResourceComponent rawResource = resourceTemplate.GetComponent<ResourceComponent>();
            if (rawResource != null)
            {
                rVal = GetEffectiveRegenRate(rawResource);
            }
            else
            {
                GameLog.warn(name + " wasn't a resource");
            }
        }
        else
        {
            GameLog.warn(name + " - couldn't find an ET by this name");
        }
        return rVal;
    }

    /// <summary>
    /// Subtracts the current value of the duration modifier resource from the base seconds, clamps
    /// the result to the min and max, then multiplies by 1000. Example: base 300, modifier 60, min
    /// 120, max 600 gives 240, returned as 240000. A resource without Regen returns -1 * 1000 =
    /// -1000.
    /// </summary>
    public int GetEffectiveRegenRate(ResourceComponent ro)
    {
        int rVal = -1;
        if (ro.Regen)
        {
            int rDuration = ro.RegenDurationSecondsBase;

            if (ro.RegenDurationEntityTemplate != null)
            {
                GameObject durationMod = ro.RegenDurationEntityTemplate;
                if (durationMod != null)
                {
                    double modValue = GetResourceValue(durationMod.GetEntityTemplateId());
                    rDuration -= Convert.ToInt32(modValue);

                }
            }
            
            if (rDuration < ro.RegenDurationSecondsMin)
            {
                rDuration = ro.RegenDurationSecondsMin;
            }
            if (rDuration > ro.RegenDurationSecondsMax)
            {
                rDuration = ro.RegenDurationSecondsMax;
            }
            rVal = rDuration;
        }
        else
        {
            GameLog.warn("Resource " + ro.gameObject.GetEntityTemplateId() + " doesn't regen");
        }
        return rVal * 1000;
    }

    /// <summary>
    /// Only the leaderboardCurrencies subtree is handled. Other keys and a null argument are
    /// ignored.
    /// </summary>
    public void ProcessServerUpdates(Dictionary<string, object> guildUpdates)
    {
        if (guildUpdates != null)
        {
            if (guildUpdates.ContainsKey("leaderboardCurrencies"))
            {
                ProcessLeaderboardCurrencyUpdates(guildUpdates.GetSubtree("leaderboardCurrencies"));
            }
        }
    }

    /// <summary>
    /// Skips entries with empty names. Each other value is converted to double and replaces that
    /// currency's amount in LBCurrency.
    /// </summary>
    public void ProcessLeaderboardCurrencyUpdates(Dictionary<string, object> leaderboardCurrencyUpdates)
    {
        if (leaderboardCurrencyUpdates != null)
        {
            foreach (KeyValuePair<string, object> pair in leaderboardCurrencyUpdates)
            {
                string currencyName = pair.Key;
                if (!String.IsNullOrEmpty(currencyName))
                {
                    double delta = Convert.ToDouble(pair.Value);
                    double oldValue = 0;
                    if (LBCurrency.ContainsKey(currencyName))
                    {
                        oldValue = LBCurrency[currencyName];
                    }
                    
                    LBCurrency[currencyName] = delta;
                }
            }
        }
    }


}
