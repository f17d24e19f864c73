/*
 * Tracks in-game events, which are entity templates tagged "event". It decides which events are
 * running by server time, turns gameplay actions passed to Track into event-resource grants, and
 * keeps local copies of each event's leaderboards. Track hands every grant to
 * UpdatePlayerStanding, which updates the player's entry and re-sorts the cached top and neighbor
 * boards, so rank and score lookups show the new value before the server is asked again.
 * SetEventTopLB and SetEventNeighborLB fill the boards under keys built from the event id and its
 * start time. Init must run before any board call, since it creates the dictionaries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventManager
{
    /// <summary>
    /// ReplaceEventResource swaps these generic resource ids for the matching resources of the
    /// active Campaign event; any other id passes through unchanged.
    /// </summary>
    public const string EVENT_RESOURCE = "e_resource_event";
    public const string EVENT_TICKET = "e_resource_event_ticket";
    public const string EVENT_BUILDING_RESOURCE_1 = "e_resource_event_building_1";
    public const string EVENT_BUILDING_RESOURCE_2 = "e_resource_event_building_2";
    public const string EVENT_BUILDING_RESOURCE_3 = "e_resource_event_building_3";

    /// <summary>
    /// Holds one board per leaderboard key (see GetEventPlayerKey and its guild variants), kept in
    /// descending score order by SortEventTopLeaderboard.
    /// </summary>
    protected Dictionary<string, List<LeaderboardData>> EventTopLeaderboards;
    /// <summary>
    /// Holds the entries around the player when the player is not on the top board.
    /// UpdatePlayerStanding sets the entry to null once it moves the player up into the top board.
    /// </summary>
    protected Dictionary<string, List<LeaderboardData>> EventNeighborLeaderboards;
    /// <summary>
    /// Stores, per key, the rank of the first neighbor entry, so GetPlayerRankInEvent can count on
    /// from it.
    /// </summary>
    protected Dictionary<string, int> EventTopNeighborScores;
    public Dictionary<string, int> EventPopulations;
    /// <summary>
    /// A value of 0 counts as never loaded, so NeedToLoadLeaderboard returns true;
    /// ForceNextLeaderboardLoad resets it to 0.
    /// </summary>
    public float LastLeaderboardsLoadedTime = 0f;
    public bool LeaderboardDirty = false;

    public void Init()
    {
        EventTopLeaderboards = new Dictionary<string, List<LeaderboardData>>();
        EventNeighborLeaderboards = new Dictionary<string, List<LeaderboardData>>();
        EventTopNeighborScores = new Dictionary<string, int>();
        EventPopulations = new Dictionary<string, int>();
        // Runs OnUserIdentified on each state load, so the boards are fetched once the player is
        // identified.
        GameState.OnStateLoaded += OnUserIdentified;
    }

    /// <summary>
    /// Reports the templates that the template service marks active, without the time-window check
    /// that GetActiveEvents applies through IsEventActive.
    /// </summary>
    public List<string> GetLiveEvents()
    {
        List<string> liveEvents = new List<string>();

        List<GameObject> events = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("event");
        foreach (GameObject eventObj in events)
        {
            if (ServiceLocator.EntityTemplates.IsEntityTemplateActive(eventObj.GetEntityTemplateId()))
            {
                liveEvents.Add(eventObj.GetEntityTemplateId());
            }
        }

        return liveEvents;
    }

    public List<string> GetActiveEvents()
    {
        List<string> activeEvents = new List<string>();

        List<GameObject> events = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("event");
        foreach (GameObject eventObj in events)
        {
            if (IsEventActive(eventObj.GetEntityTemplateId()))
            {
                activeEvents.Add(eventObj.GetEntityTemplateId());
            }
        }

        return activeEvents;
    }

    /// <summary>
    /// Returns the first active guild event in tag-index order, or null when none is running.
    /// </summary>
    public string GetActiveGuildEvent()
    {
        List<string> activeEvents = GetActiveEvents();

        foreach (string entityTemplateId in activeEvents)
        {
            GameObject ete = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
            EventComponent eComponent = ete.GetComponent<EventComponent>();
            if (eComponent.IsGuildEvent == true)
            {
                return entityTemplateId;
            }
        }

        return null;
    }

    public bool IsStrippedCombatEventActive()
    {
        List<string> activeEvents = GetActiveEvents();

        foreach (string entityTemplateId in activeEvents)
        {
            GameObject ete = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
            EventComponent eComponent = ete.GetComponent<EventComponent>();
            if (eComponent.EventType == "StrippedCombat")
            {
                return true;
            }
        }
        return false;
    }

    public void OnUserIdentified()
    {
        // A null or empty screen name, or a player who cannot see events, skips the fetch.
        if ((GameState.Authentication.ScreenName != null) && (GameState.Authentication.ScreenName != string.Empty) && GameState.Player.CanSeeEvents)
        {
            FetchEventLeaderboards();
        }
    }

    /// <summary>
    /// A template that is not found gives false. A template lacking either the timing or the event
    /// component counts as always active. Server milliseconds divided by 1000 are compared with the
    /// window, inclusive at both ends: 1,500,000 ms is 1500 s, so a window of 1000–2000 is active.
    /// </summary>
    public bool IsEventActive(string entityTemplateId)
    {
        GameObject ete = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId, true);
        if (ete == null)
        {
            return false;
        }

        if (!ete.HasComponent<TimedContentComponent>() || !ete.HasComponent<EventComponent>())
        {
            return true;
        }

        TimedContentComponent tComponent = ete.GetComponent<TimedContentComponent>();
        EventComponent eComponent = ete.GetComponent<EventComponent>();
        if (((ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d) >= tComponent.StartTime) && ((ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d) <= tComponent.EndTime))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The payout test has no end bound. It is true once server time is past both StartTime and
    /// EventRewardTime, and stays true after EndTime. Missing components also give true.
    /// </summary>
    public bool IsEventPayingOut(string entityTemplateId)
    {
        GameObject ete = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
        if (!ete.HasComponent<TimedContentComponent>() || !ete.HasComponent<EventComponent>())
        {
            return true;
        }

        TimedContentComponent tComponent = ete.GetComponent<TimedContentComponent>();
        EventComponent eComponent = ete.GetComponent<EventComponent>();
        if (((ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d) >= tComponent.StartTime) && ((ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d) >= eComponent.EventRewardTime))
        {
            return true;
        }

        return false;
    }

    public void FetchEventLeaderboards()
    {
        ROGetEventLeaderboardTransaction transaction = new ROGetEventLeaderboardTransaction();
        transaction.queue();
    }

    public bool NeedToLoadLeaderboard
    {
        get
        {
            // A reload is due when the guild board is dirty, when the local flag is set and more
            // than 60 s have passed, when nothing has loaded yet, or after 300 s in any case.
            // Dirty at 45 s after a load gives false; at 61 s it gives true.
            return ServiceLocator.Guilds.EventLeaderboardDirty ||
                    ((LeaderboardDirty == true) && ((Time.realtimeSinceStartup - LastLeaderboardsLoadedTime) > 60f)) ||
                    (LastLeaderboardsLoadedTime == 0.0) ||
                    ((Time.realtimeSinceStartup - LastLeaderboardsLoadedTime) > 300f);
        }
    }

    public void ForceNextLeaderboardLoad()
    {
        // Zeroing the load time makes NeedToLoadLeaderboard true at the next check, however little
        // time has passed.
        LeaderboardDirty = true;
        LastLeaderboardsLoadedTime = 0f;
    }

    public string GetEventPlayerKey(string entityTemplateId)
    {
        GameObject ete = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
        // Appending the start time gives each run of a repeating event its own key: id X with
        // StartTime 1000 gives "X1000".
        return entityTemplateId + ete.GetComponent<TimedContentComponent>().StartTime.ToString();
    }

    public string GetEventGuildMemberKey(string entityTemplateId)
    {
        // Appending the guild id keeps the player's contribution separate for each guild.
        return GetEventPlayerKey(entityTemplateId) + GameState.Player.Guild.GuildId;
    }

    public string GetEventGuildKey(string entityTemplateId)
    {
        return GetEventPlayerKey(entityTemplateId) + "guild";
    }

    /// <summary>
    /// Returns null when no board is loaded for the key; callers test for this.
    /// </summary>
    public List<LeaderboardData> GetEventTopLB(string lbKey)
    {
        if (EventTopLeaderboards.ContainsKey(lbKey))
        {
            return EventTopLeaderboards[lbKey];
        }
        return null;
    }

    public List<LeaderboardData> GetEventNeighborLB(string lbKey)
    {
        if (EventNeighborLeaderboards.ContainsKey(lbKey))
        {
            return EventNeighborLeaderboards[lbKey];
        }
        return null;
    }

    /// <summary>
    /// Returns -1 when no neighbor board was ever set for the key.
    /// </summary>
    public int GetEventNeighborRank(string lbKey)
    {
        if (EventTopNeighborScores.ContainsKey(lbKey))
        {
            return EventTopNeighborScores[lbKey];
        }
        return -1;
    }

    /// <summary>
    /// The rank is 0-based. It is the player's index on the top board, or else the stored neighbor
    /// base rank plus the player's index on the neighbor board, or -1 if the player is on neither.
    /// With base rank 50 and the player third among the neighbors, the result is 52.
    /// </summary>
    public int GetPlayerRankInEvent(string lbKey)
    {
        List<LeaderboardData> topLB = GetEventTopLB(lbKey);
        int rank = 0;
        if (topLB != null)
        {
            foreach (LeaderboardData rankData in topLB)
            {
                if (rankData.IsSelf == true)
                {
                    return rank;
                }
                rank++;
            }
        }

        List<LeaderboardData> neighborLB = GetEventNeighborLB(lbKey);
        if ((neighborLB == null) || (neighborLB.Count == 0))
        {
            return -1;
        }

        rank = this.GetEventNeighborRank(lbKey);
        foreach (LeaderboardData rankData in neighborLB)
        {
            if (rankData.IsSelf == true)
            {
                return rank;
            }
            rank++;
        }
        return -1;
    }

    /// <summary>
    /// Searches in the same order as GetPlayerRankInEvent and returns the score stored under lbKey,
    /// or 0 when there is no self entry or no score.
    /// </summary>
    public long GetPlayerScoreInEvent(string lbKey)
    {
        List<LeaderboardData> topLB = GetEventTopLB(lbKey);
        if (topLB != null)
        {
            foreach (LeaderboardData rankData in topLB)
            {
                if (rankData.IsSelf == true)
                {
                    return rankData.EventScores.ContainsKey(lbKey) ? rankData.EventScores[lbKey] : 0;
                }
            }
        }

        List<LeaderboardData> neighborLB = GetEventNeighborLB(lbKey);
        if ((neighborLB == null) || (neighborLB.Count == 0))
        {
            return 0;
        }

        foreach (LeaderboardData rankData in neighborLB)
        {
            if (rankData.IsSelf == true)
            {
                return rankData.EventScores.ContainsKey(lbKey) ? rankData.EventScores[lbKey] : 0;
            }
        }

        return 0;
    }

    /// <summary>
    /// Replaces the board wholesale, drops entries flagged Fabricated and sorts the rest. An
    /// element that is not a dictionary is passed on as null.
    /// </summary>
    public void SetEventTopLB(string eventKey, List<object> top)
    {
        EventTopLeaderboards[eventKey] = new List<LeaderboardData>();
        foreach (object o in top)
        {
            LeaderboardData lb = new LeaderboardData();
            lb.loadFromServerData(o as Dictionary<string, object>);
            if (lb.Fabricated == false)
            {
                EventTopLeaderboards[eventKey].Add(lb);
            }
        }
        SortEventTopLeaderboard(eventKey);
    }

    public void SetEventNeighborLB(string eventKey, int rank, List<object> neighbors)
    {
        // If the player already has a rank, on the top board or on the current neighbor board, the
        // incoming neighbor data is ignored and the base rank is left as it is.
        if (GetPlayerRankInEvent(eventKey) >= 0)
        {
            return;
        }

        EventNeighborLeaderboards[eventKey] = new List<LeaderboardData>();
        EventTopNeighborScores[eventKey] = rank;
        foreach (object o in neighbors)
        {
            LeaderboardData lb = new LeaderboardData();
            lb.loadFromServerData(o as Dictionary<string, object>);
            if (lb.Fabricated == false)
            {
                EventNeighborLeaderboards[eventKey].Add(lb);
            }
        }
        SortEventNeighborLeaderboard(eventKey);
    }

    /// <summary>
    /// Refreshes the player's score under eventKey from GetEventResourceValue, then keeps the
    /// boards ordered. A player on the neighbor board who now matches or beats the last top entry
    /// is moved into the top board.
    /// </summary>
    public void UpdatePlayerStanding(string eventKey, string resourceName)
    {
        LeaderboardData myself = null;
        // Updates the self entry on the neighbor board first and remembers it for the promotion
        // check below.
        if (EventNeighborLeaderboards.ContainsKey(eventKey) && (EventNeighborLeaderboards[eventKey] != null))
        {
            List<LeaderboardData> lbNeighbor = EventNeighborLeaderboards[eventKey];
            foreach (LeaderboardData rankData in lbNeighbor)
            {
                if (rankData.IsSelf == true)
                {
                    rankData.EventScores[eventKey] = Convert.ToInt64(rankData.GetEventResourceValue(resourceName, eventKey));
                    myself = rankData;
                    break;
                }
            }
        }


        // The top board may not be loaded for this key yet; there is nothing to rank against then.
        List<LeaderboardData> lbTop = GetEventTopLB(eventKey);
        if (lbTop == null)
        {
            return;
        }
        // A rank past the top board's last index means the player sits on the neighbor board: with
        // 10 top entries, rank 12 gives 13 > 10. A rank of -1 gives 0, which never exceeds the
        // count, so an unranked player takes the else branch.
        if (((GetPlayerRankInEvent(eventKey) + 1) > lbTop.Count) && (myself != null))
        {
            // Ties promote because the test uses <=: with a last top score of 900, a player at 900
            // or 950 replaces that entry. The neighbor board is nulled so later lookups find the
            // player only on the top board.
            if ((lbTop.Count > 0) && (lbTop[lbTop.Count - 1].EventScores[eventKey] <= myself.EventScores[eventKey]))
            {
                EventNeighborLeaderboards[eventKey] = null;
                EventTopLeaderboards[eventKey].RemoveAt(lbTop.Count - 1);
                EventTopLeaderboards[eventKey].Add(myself);
                SortEventTopLeaderboard(eventKey);
            }
            else
            {
                // The player stays below the top board, but their score changed, so only the
                // neighbor order is refreshed.
                SortEventNeighborLeaderboard(eventKey);
            }
        }
        else
        {
            // In this branch the player is either on the top board, where the score is updated in
            // place, or on no board at all.
            bool found = false;
            foreach (LeaderboardData rankData in EventTopLeaderboards[eventKey])
            {
                if (rankData.IsSelf == true)
                {
                    found = true;
                    rankData.EventScores[eventKey] = Convert.ToInt64(rankData.GetEventResourceValue(resourceName, eventKey));
                    break;
                }
            }
            if (!found)
            {
                // With no self entry the cached boards cannot show the new score, so a reload is
                // flagged.
                ServiceLocator.EventManager.LeaderboardDirty = true;
            }
            SortEventTopLeaderboard(eventKey);
        }
    }

    protected void SortEventTopLeaderboard(string key)
    {
        // Sorts by descending score, and a missing score counts as 0. List.Sort is not stable, so
        // entries with equal scores may swap places between sorts.
        EventTopLeaderboards[key].Sort((x, y) =>
        {
            long val1 = 0;
            long val2 = 0;
            if (x.EventScores != null && x.EventScores.ContainsKey(key))
            {
                val1 = x.EventScores[key];
            }
            if (y.EventScores != null && y.EventScores.ContainsKey(key))
            {
                val2 = y.EventScores[key];
            }
            if (val1 > val2)
            {
                return -1;
            }
            else if (val1 < val2)
            {
                return 1;
            }
            return 0;
        });
    }

    protected void SortEventNeighborLeaderboard(string key)
    {
        // Uses the same descending order as the top board.
        EventNeighborLeaderboards[key].Sort((x, y) =>
        {
            long val1 = 0;
            long val2 = 0;
            if (x.EventScores != null && x.EventScores.ContainsKey(key))
            {
                val1 = x.EventScores[key];
            }
            if (y.EventScores != null && y.EventScores.ContainsKey(key))
            {
                val2 = y.EventScores[key];
            }
            if (val1 > val2)
            {
                return -1;
            }
            else if (val1 < val2)
            {
                return 1;
            }
            return 0;
        });
    }

    /// <summary>
    /// Does nothing for players who cannot see events. For each active event, every action whose
    /// key and source match adds delta × Multiplier to the event resource under the player key. For
    /// a guild event it then passes the resulting score on to the member and guild keys.
    /// </summary>
    public void Track(string key, int delta, string source = "")
    {
        if (!GameState.Player.CanSeeEvents)
            return;

        // convert to campaign resource is conditions are met
        key = ReplaceEventResource(key);

        List<GameObject> events = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("event");
        foreach (GameObject eventObj in events)
        {
            string entityTemplateId = eventObj.GetEntityTemplateId();
            if (eventObj.HasComponent<EventComponent>() && IsEventActive(entityTemplateId))
            {
                EventComponent eventData = eventObj.GetComponent<EventComponent>();
                // Guild events are skipped for players who are not in a guild.
                if (eventData.IsGuildEvent && GameState.Player.IsGuildMember == false) { continue; }
                foreach (EventAction action in eventData.Actions)
                {
                    if ( string.IsNullOrEmpty(action.Key) || action.Key.Equals(key) )
                    {
                        if ( string.IsNullOrEmpty(action.Source) || action.Source.Equals(source) )
                        {
                            // An empty key or source matches anything, so an action with neither
                            // set is rejected here rather than firing on every call.
                            if ( !string.IsNullOrEmpty(action.Key) || !string.IsNullOrEmpty(action.Source) )
                            {
                                // Increment fires only for positive delta and Decrement only for
                                // negative. Delta fires for any sign, so EquipGear's -1 can match
                                // Decrement or Delta.
                                if ((action.Type == "Increment" && delta > 0) || (action.Type == "Decrement" && delta < 0) || (action.Type == "Delta"))
                                {
                                    ServiceLocator.EventManager.LeaderboardDirty = true;
                                    string playerKey = GetEventPlayerKey(entityTemplateId);

                                    // This is actually the first event so we need to fetch this from the server.
                                    if (GameState.Player.GetEventResourceValue(eventData.Resource, playerKey) == 0)
                                    {
                                        ForceNextLeaderboardLoad();
                                    }

                                    // Granting delta 3 with multiplier 2 adds 6. The return value,
                                    // not the delta, is what the guild keys receive.
                                    double score = GameState.Player.GrantEventResource(eventData.Resource, playerKey, delta * action.Multiplier);
                                    // Standings are updated right after each grant, so the cached
                                    // boards match the value just granted.
                                    UpdatePlayerStanding(playerKey, eventData.Resource);

                                    if (eventData.IsGuildEvent)
                                    {
                                        string memberKey = GetEventGuildMemberKey(entityTemplateId);
                                        GameState.Player.GrantEventResource(eventData.Resource, memberKey, score);
                                        UpdatePlayerStanding(memberKey, eventData.Resource);

                                        string guildKey = GetEventGuildKey(entityTemplateId);
                                        GameState.Player.Guild.GrantEventResource(eventData.Resource, guildKey, score);
                                        UpdatePlayerStanding(guildKey, eventData.Resource);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The first active Campaign event whose fields cover this id decides the result: EVENT_TICKET
    /// returns that event's EventTicket. A Campaign event that matches none of the ids does not end
    /// the loop, and without a match the name is returned as given.
    /// </summary>
    public string ReplaceEventResource(string resourceName)
    {
        List<string> activeEvents = ServiceLocator.EventManager.GetActiveEvents();

        foreach (string entityTemplateId in activeEvents)
        {
            GameObject ete = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
            EventComponent eComponent = ete.GetComponent<EventComponent>();
            if (eComponent.EventType == "Campaign")
            {
                if( resourceName == EVENT_RESOURCE)
                {
                    return eComponent.Resource;
                }
                else if( resourceName == EVENT_TICKET)
                {
                    return eComponent.EventTicket;
                }
                else if( resourceName == EVENT_BUILDING_RESOURCE_1)
                {
                    return eComponent.EventBuildingResource1;
                }
                else if( resourceName == EVENT_BUILDING_RESOURCE_2)
                {
                    return eComponent.EventBuildingResource2;
                }
                else if (resourceName == EVENT_BUILDING_RESOURCE_3)
                {
                    return eComponent.EventBuildingResource3;
                }
            }
        }

        return resourceName;
    }
}
