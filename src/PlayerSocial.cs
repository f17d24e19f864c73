/*
 * Holds another player's public profile, PvP stats, guild heraldry and per-event scores, filled
 * from a server dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerSocial
{
    public string PlayerId;
    public double LastLoginDate;
    public double LastLogoutDate;
    public double PVPScore;
    public double PVPAttackWins;
    public double PVPDefenseWins;
    public string ScreenName;
    public double Trophies;
    public double Power;
    public int Level;
    public bool Fabricated;
    public Dictionary<string,long> EventScores;

    public string GuildId;
    public string GuildName;
    public string GuildHerald;
    public string GuildHeraldBackgroundColor;
    public string GuildHeraldForegroundColor;

    /// <summary>
    /// Only fields whose keys are present get overwritten, so calling this again with partial data
    /// keeps the earlier values for absent keys.
    /// </summary>
    public void loadFromServerData(Dictionary<string, object> data)
    {
        if (data.ContainsKey("LastLoginDate"))
        {
            LastLoginDate = Convert.ToDouble(data["LastLoginDate"]);
        }

        if (data.ContainsKey("LastLogoutDate"))
        {
            LastLogoutDate = Convert.ToDouble(data["LastLogoutDate"]);
        }

        if (data.ContainsKey("PVPAttackWins"))
        {
            PVPAttackWins = Convert.ToDouble(data["PVPAttackWins"]);
        }

        if (data.ContainsKey("PVPDefenseWins"))
        {
            PVPDefenseWins = Convert.ToDouble(data["PVPDefenseWins"]);
        }

        if (data.ContainsKey("PVPScore"))
        {
            PVPScore = Convert.ToDouble(data["PVPScore"]);
        }

        if (data.ContainsKey("Trophies"))
        {
            Trophies = Convert.ToDouble(data["Trophies"]);
        }

        if (data.ContainsKey("Power"))
        {
            Power = Convert.ToDouble(data["Power"]);
        }

        if (data.ContainsKey("Fabricated"))
        {
            Fabricated = Convert.ToBoolean(data["Fabricated"]);
        }

        if (data.ContainsKey("Level"))
        {
            Level = Convert.ToInt32(data["Level"]);
        }

        // ScreenName and PlayerId use ToString, so a non-string value is turned into text, while
        // the guild fields use an as cast and become null for any non-string value.
        if (data.ContainsKey("ScreenName"))
        {
            ScreenName = data["ScreenName"].ToString();
        }

        if (data.ContainsKey("PlayerId"))
        {
            PlayerId = data["PlayerId"].ToString();
        }

        if (data.ContainsKey("GuildId"))
        {
            GuildId = data["GuildId"] as string;
        }

        if (data.ContainsKey("GuildName"))
        {
            GuildName = data["GuildName"] as string;
        }

        if (data.ContainsKey("HeraldShapeChoice"))
        {
            GuildHerald = data["HeraldShapeChoice"] as string;
        }

        if (data.ContainsKey("HeraldColorChoice"))
        {
            GuildHeraldBackgroundColor = data["HeraldColorChoice"] as string;
        }

        // The key is read exactly as spelled here, so the server must send that same spelling.
        if (data.ContainsKey("HeraldForegoundColorChoice"))
        {
            GuildHeraldForegroundColor = data["HeraldForegoundColorChoice"] as string;
        }

        // EventScores is replaced by a fresh dictionary only when the key holds a non-null value,
        // and each score is converted to long.
        if (data.ContainsKey("EventScores") && data["EventScores"] != null)
        {
            EventScores = new Dictionary<string,long>();
            Dictionary<string,object> eventScoresDict = data["EventScores"] as Dictionary<string,object>;
            foreach(KeyValuePair<string,object> entry in eventScoresDict)
            {
                EventScores[entry.Key] = Convert.ToInt64(entry.Value);
            }
        }
    }
}
