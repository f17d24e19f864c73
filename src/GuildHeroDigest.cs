/*
 * Holds a snapshot of one hero that a guild member has lent to the guild, filled either from a
 * server dictionary or from a locally owned hero's persistent data. Level and rental cost are
 * derived from XP and global tuning values. IsBusy combines the shared rental limit, the cooldown
 * since last use and the local player's active transient rentals to decide whether the hero can be
 * rented now. The label methods produce localized display text for the hero's name and level.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using UnityEngine;

[System.Serializable]
public class GuildHeroDigest
{
    /// <summary>
    /// Template name of the hero; loadFromServerData fills it from the server's "Name" key, not
    /// from a key of the same name.
    /// </summary>
    public string   EntityTemplateId;
    /// <summary>
    /// Not read by loadFromServerData; GuildMember sets it from the dictionary key the hero is
    /// stored under, and InitFromEntityInstance copies it from the local hero.
    /// </summary>
    public string   EntityId;
    public string   HeroName;
    public int      HairType;
    public int      XP;
    public int      EquipmentLevel;
    public int      EvolveLevel;
    /// <summary>
    /// StorageTime and LastUsageTime are compared in IsBusy against server time divided by 1000, so
    /// they share that unit.
    /// </summary>
    public int      StorageTime;
    public int      LastUsageTime;
    public int      Usages;
    public string   OwnerId;
    public string   OwnerName;
    public Dictionary<string, int> Traits;

    public GuildHeroDigest()
    {
    }

    /// <summary>
    /// Only keys present in data overwrite fields, so a second call keeps earlier values for
    /// missing keys, except Traits, which is always rebuilt from scratch.
    /// </summary>
    public void loadFromServerData(Dictionary<string, object> data)
    {
        if (data.ContainsKey("Name"))
        {
            this.EntityTemplateId = data["Name"] as string;
        }
        if (data.ContainsKey("HeroName"))
        {
            this.HeroName = data["HeroName"] as string;
        }
        if (data.ContainsKey("OwnerId"))
        {
            this.OwnerId = data["OwnerId"] as string;
        }
        if (data.ContainsKey("OwnerName"))
        {
            this.OwnerName = data["OwnerName"] as string;
        }        
        if (data.ContainsKey("HairType"))
        {
            this.HairType = Convert.ToInt32(data["HairType"]);
        }
        if (data.ContainsKey("XP"))
        {
            this.XP = Convert.ToInt32(data["XP"]);
        }
        if (data.ContainsKey("EquipmentLevel"))
        {
            this.EquipmentLevel = Convert.ToInt32(data["EquipmentLevel"]);
        }
        if (data.ContainsKey("EvolveLevel"))
        {
            this.EvolveLevel = Convert.ToInt32(data["EvolveLevel"]);
        }
        if (data.ContainsKey("StorageTime"))
        {
            this.StorageTime = Convert.ToInt32(data["StorageTime"]);
        }
        if (data.ContainsKey("LastUsageTime"))
        {
            this.LastUsageTime = Convert.ToInt32(data["LastUsageTime"]);
        }
        if (data.ContainsKey("Usages"))
        {
            this.Usages = Convert.ToInt32(data["Usages"]);
        }

        // Traits is replaced even when the payload has no "Traits" entry, so a reload without
        // traits leaves an empty dictionary rather than stale ones.
        this.Traits = new Dictionary<string, int>();
        if (data.ContainsKey("Traits"))
        {
            Dictionary<string, object> traitDict = data["Traits"] as Dictionary<string, object>;
            if (traitDict != null)
            {
                foreach(KeyValuePair<string, object> kvp in traitDict)
                {
                    // Each trait value goes through Convert.ToInt32, which accepts boxed numbers
                    // or numeric strings; a double such as 2.5 rounds to the even value 2.
                    this.Traits[kvp.Key] = Convert.ToInt32(kvp.Value);
                }
            }
        }
    }
    
    /// <summary>
    /// Copies only identity, name, hair, XP and upgrade levels; the owner, usage and trait fields
    /// keep whatever values they already had.
    /// </summary>
    public void InitFromEntityInstance(EntityPersistentData data)
    {
        this.EntityId = data.EntityId;
        this.EntityTemplateId = data.EntityTemplateId;
        this.EquipmentLevel = Convert.ToInt32(data.Stats.EquipmentLevel);
        this.EvolveLevel = Convert.ToInt32(data.Stats.EvolveLevel);
        this.HeroName = data.Stats.CustomName;
        this.HairType = data.Stats.HairType;
        this.XP = Convert.ToInt32(data.Stats.XP);
    }

    public int Level
    {
        // Level is recomputed from XP on every read through the growth curve, so changing XP
        // changes Level, RentalCost and the level label.
        get { return ServiceLocator.GrowthCurveManager.GetCurrentHeroLevel(this.XP); }
    }


    public double RentalCost
    {
        get 
        {
            // The level is divided by the tuned maximum rental level, giving a ratio of 0.5 when
            // the hero sits at half that maximum.
            double powerRatio = Convert.ToDouble(this.Level) / MasterTuningComponent.Instance.RentalHeroLevelMax;
            double rentalCost = MasterTuningComponent.Instance.RentalCoinBase * powerRatio * MasterTuningComponent.Instance.RentCostMod;
            // The cost is rounded up to a whole number. For example, with level 7, a maximum of
            // 40, a base of 100 and a modifier of 1, the cost is 0.175 × 100 = 17.5, returned as
            // 18.
            return Math.Ceiling(rentalCost);
        }
    }

    public bool IsBusy
    {
        get
        {
            // Converts projected server milliseconds to seconds so the value matches LastUsageTime
            // and the transient EndTime.
            double currentServerTimestamp = ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d;            
            // The hero is busy when any of three conditions holds: usages exceed the global limit,
            // the last use falls within the cooldown window, or the local player holds an
            // unexpired rental of it. For example, with now = 1000, cooldown = 300 and
            // LastUsageTime = 800, 800 > 700, so the hero is busy.
            return this.Usages > MasterTuningComponent.Instance.GlobalGuildRentals 
                || this.LastUsageTime > (currentServerTimestamp - MasterTuningComponent.Instance.GuildRentalCooldown)
                || (GameState.Player.TransientHeroes.ContainsKey(this.EntityId) && GameState.Player.TransientHeroes[this.EntityId].Transient.EndTime > currentServerTimestamp);
        }
    }

    public string GetNameLabel()
    {
        // Falls back to the localized template name from the "Classes" table when no custom name
        // is set.
        return !string.IsNullOrEmpty(this.HeroName) ? this.HeroName : JB.Loc(this.EntityTemplateId + "_name", "Classes");        
    }
    
    public string GetLevelLabel()
    {
        // Formats the level with "N0" group separators and pairs it with the localized class name
        // in the level_class_label template.
        return JB.LocWithParams("level_class_label", Hash.Create("level", this.Level.ToString("N0"), "class", JB.Loc(this.EntityTemplateId, "Classes")));
    }
}
