/*
 * Holds a summary of one guild, read from a server dictionary by loadFromServerData, with checks
 * for whether it is the local player's guild and whether it has room. Fields whose keys are absent
 * keep their earlier values, while EventScores is rebuilt on every load.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[System.Serializable]
public class GuildDigest
{
    public string GuildId;

    public string GuildName;
    public string Description;
    public string Herald;
    public string HeraldColorChoice;
    public string HeraldForegroundColorChoice;
    public int Level;
    public int Capacity;
    public int MemberCount;
    public string Policy;
    public string LeaderName;
    public bool Deleted;
    public int TotalHonor;
    public int MinTrophies;
    public double AveragePowerLevel;

    public Dictionary<string, long> EventScores;

    /// <summary>
    /// Matches by id against the local player's guild, like Guild.IsPlayerGuild.
    /// </summary>
    public bool IsPlayerGuild 
    {
        get 
        {
            return (GameState.Player != null) && (GameState.Player.Guild != null) && (GameState.Player.Guild.GuildId == GuildId);
        }
    }

    /// <summary>
    /// Full once MemberCount reaches Capacity, e.g. 30 of 30. A Capacity that was never loaded
    /// stays 0, so such a guild reads as full.
    /// </summary>
    public bool IsFull
    {
        get
        {
            return Capacity <= MemberCount;
        }
    }

    public void loadFromServerData(Dictionary<string, object> data)
    {
        if (data.ContainsKey("Id"))
        {
            GuildId = data["Id"] as string;
        }

        if (data.ContainsKey("Name"))
        {
            GuildName = data["Name"] as string;
        }
        if (data.ContainsKey("Description"))
        {
            Description = data["Description"] as string;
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

        if (data.ContainsKey("Level"))
        {
            Level = Convert.ToInt32(data["Level"]);
        }
        // Capacity comes from MaxCapacity and MemberCount from NumberOfMembers, and these two feed
        // IsFull.
        if (data.ContainsKey("MaxCapacity"))
        {
            Capacity = Convert.ToInt32(data["MaxCapacity"]);
        }
        if (data.ContainsKey("MinTrophies"))
        {
            MinTrophies = Convert.ToInt32(data["MinTrophies"]);
        }

        if (data.ContainsKey("NumberOfMembers"))
        {
            MemberCount = Convert.ToInt32(data["NumberOfMembers"]);
        }

        if (data.ContainsKey("LeaderName"))
        {
            LeaderName = data["LeaderName"] as string;
        }
        if (data.ContainsKey("JoinPolicy"))
        {
            Policy = data["JoinPolicy"] as string;
        }
        if (data.ContainsKey("Deleted"))
        {
            Deleted = Convert.ToBoolean(data["Deleted"]);
        }
        // The server's TotalTrophies value is stored as TotalHonor.
        if (data.ContainsKey("TotalTrophies"))
        {
            TotalHonor = Convert.ToInt32(data["TotalTrophies"]);
        }

        if (data.ContainsKey("MinTrophies"))
        {
            MinTrophies = Convert.ToInt32(data["MinTrophies"]);
        }

        if (data.ContainsKey("AveragePowerLevel"))
        {
            AveragePowerLevel = Convert.ToDouble(data["AveragePowerLevel"]);
        }

        // A new dictionary is made on each load. A missing or null EventScores entry leaves it
        // empty, and each score is converted to long.
        EventScores = new Dictionary<string, long>();
        if (data.ContainsKey("EventScores") && (data["EventScores"] != null))
        {
            Dictionary<string, object> serverEventScores = data["EventScores"] as Dictionary<string, object>;
            foreach (KeyValuePair<string, object> eScore in serverEventScores)
            {
                EventScores[eScore.Key] = Convert.ToInt64(eScore.Value);
            }
        }
    }
}
