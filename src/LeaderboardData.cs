/*
 * Wraps one leaderboard row, which is either a player or a guild, and exposes scores, fabrication
 * and ownership checks that work the same way for both.
 */
using System.Collections.Generic;
using UnityEngine;

public class LeaderboardData
{
    public PlayerSocial PlayerSocial;
    public GuildDigest  GuildDigest;

    public LeaderboardData()
    {
    }

    /// <summary>
    /// The presence of "PlayerId" decides the row kind; every other payload is parsed as a guild.
    /// </summary>
    public void loadFromServerData(Dictionary<string, object> data)
    {
        if (data.ContainsKey("PlayerId"))
        {
            this.loadPlayerSocial(data);
        }
        else
        {
            this.loadGuildDigest(data);
        }
    }

    public void loadPlayerSocial(Dictionary<string, object> data)
    {
        this.PlayerSocial = new PlayerSocial();
        this.PlayerSocial.loadFromServerData(data);
    }

    public void loadGuildDigest(Dictionary<string, object> data)
    {
        this.GuildDigest = new GuildDigest();
        this.GuildDigest.loadFromServerData(data);
    }

    /// <summary>
    /// The player scores take precedence, then the guild scores. When neither exists, a new empty
    /// dictionary is returned on each read.
    /// </summary>
    public Dictionary<string, long> EventScores
    {
        get
        {
            if (PlayerSocial != null && PlayerSocial.EventScores != null) { return PlayerSocial.EventScores; }
            if (GuildDigest != null && GuildDigest.EventScores != null) { return GuildDigest.EventScores; }
            return new Dictionary<string, long>();
        }
    }


    /// <summary>
    /// Only player rows can be fabricated; guild rows always return false.
    /// </summary>
    public bool Fabricated
    {
        get
        {
            if (PlayerSocial != null) { return PlayerSocial.Fabricated; }
            return false;
        }
    }

    public bool IsSelf
    {
        get
        {
            if (PlayerSocial != null) { return PlayerSocial.PlayerId == GameState.Authentication.PlatformUserId; }
            // A guild row is the local player's own only when the player currently has a guild
            // with the same id.
            if (GuildDigest != null) { return GameState.Player.Guild != null && GuildDigest.GuildId == GameState.Player.Guild.GuildId; }
            return false;
        }
    }

    /// <summary>
    /// Reads the value from the local player's or local guild's state, chosen by the row kind, not
    /// from this row's data; it returns 0 when the row is empty.
    /// </summary>
    public double GetEventResourceValue(string resourceName, string eventKey)
    {
        if (this.PlayerSocial != null)
        {
            return GameState.Player.GetEventResourceValue(resourceName, eventKey);
        }
        else if (this.GuildDigest != null)
        {
            return GameState.Player.Guild.GetEventResourceValue(resourceName, eventKey);
        }
        return 0;        
    }
}
