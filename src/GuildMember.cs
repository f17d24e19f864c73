/*
 * Holds one guild member's profile and the heroes they have shared with the guild, built from a
 * server dictionary. loadFromServerObject maps server keys to fields and builds a GuildHeroDigest
 * for each non-null hero entry, keyed by its entity id. MergeSocial later overwrites activity and
 * ranking fields with fresher social data. RoleFriendlyName turns the stored role code into a
 * display key.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using UnityEngine;

[System.Serializable]
public class GuildMember
{
    public string       UserId;
    public string       Role;
    public long         JoinDate;
    public long         LastSeen;
    public int          Power;
    public int          TrophyCount;
    public string       ScreenName;
    public int          PlayerLevel;
    public string       GuildId;
    public string       GuildName;
    public string       GuildHerald;
    public string       GuildHeraldBackgroundColor;
    public string       GuildHeraldForegroundColor;
    /// <summary>
    /// Maps hero entity id to its digest; the constructor creates it empty so loading can add to it
    /// directly.
    /// </summary>
    public Dictionary<string, GuildHeroDigest> GuildHeroes;

    public GuildMember()
    {
        this.GuildHeroes = new Dictionary<string, GuildHeroDigest>();
    }

    /// <summary>
    /// Fields change only when their key is present. Server key names differ from field names, for
    /// example "PlayerId" goes to UserId and "HeraldColorChoice" goes to the background color.
    /// </summary>
    public void loadFromServerObject(Dictionary<string, object> data)
    {
        if (data.ContainsKey("PlayerId")) { this.UserId = data["PlayerId"] as string; }
        if (data.ContainsKey("Role")) { this.Role = data["Role"] as string; }
        if (data.ContainsKey("PlayerScreenName")) { this.ScreenName = data["PlayerScreenName"] as string; }
        // JoinedOn and LastSeen are read as 64-bit values, while Power and the other counters are
        // 32-bit.
        if (data.ContainsKey("JoinedOn")) { this.JoinDate = Convert.ToInt64(data["JoinedOn"]); }
        if (data.ContainsKey("LastSeen")) { this.LastSeen = Convert.ToInt64(data["LastSeen"]); }
        if (data.ContainsKey("Power")) { this.Power = Convert.ToInt32(data["Power"]); }
        if (data.ContainsKey("TrophyCount")) { this.TrophyCount = Convert.ToInt32(data["TrophyCount"]); }
        if (data.ContainsKey("PlayerLevel")) { this.PlayerLevel = Convert.ToInt32(data["PlayerLevel"]); }
        if (data.ContainsKey("GuildId")) { this.GuildId = data["GuildId"] as string; }
        if (data.ContainsKey("GuildName")) { this.GuildName = data["GuildName"] as string; }
        if (data.ContainsKey("HeraldShapeChoice")) { this.GuildHerald = data["HeraldShapeChoice"] as string; }
        if (data.ContainsKey("HeraldColorChoice")) { this.GuildHeraldBackgroundColor = data["HeraldColorChoice"] as string; }
        if (data.ContainsKey("HeraldForegoundColorChoice")) { this.GuildHeraldForegroundColor = data["HeraldForegoundColorChoice"] as string; }

        // Heroes are added or replaced by key but never removed, so entries missing from a later
        // payload stay in GuildHeroes.
        if (data.ContainsKey("GuildHeroes"))
        {
            Dictionary<string, object> heroDict = data["GuildHeroes"] as Dictionary<string, object>;
            if (heroDict != null)
            {
                foreach (KeyValuePair<string, object> kvp in heroDict)
                {
                    if (kvp.Value != null)
                    {
                        Dictionary<string, object> heroData = kvp.Value as Dictionary<string, object>;
                        GuildHeroDigest hero = new GuildHeroDigest();
                        hero.loadFromServerData(heroData);
                        // EntityId is taken from the dictionary key after loading, because the
                        // hero payload itself does not set that field.
                        hero.EntityId = kvp.Key;
                        this.GuildHeroes[kvp.Key] = hero;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Overwrites LastSeen, Power and TrophyCount with explicit casts from the social record's own
    /// types, so values outside the target range are truncated rather than rejected.
    /// </summary>
    public void MergeSocial(PlayerSocial social)
    {
        this.LastSeen = (long)social.LastLoginDate;
        this.Power = (int)social.Power;
        this.TrophyCount = (int)social.Trophies;
    }

    /// <summary>
    /// Maps the four known server role codes to display keys; any other value, including null,
    /// yields an empty string.
    /// </summary>
    public string RoleFriendlyName
    {
        get
        {
            if (this.Role == "MASTER") { return "Leader"; }
            if (this.Role == "OFFICER") { return "Officer"; }
            if (this.Role == "MEMBER") { return "Member"; }
            if (this.Role == "SECRETMASTER") { return "SecretLeader"; }
            return string.Empty;
        }
    }
}
