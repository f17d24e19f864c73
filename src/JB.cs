/*
 * Provides localization lookups and analytics milestones. Loc and LocWithParams accept either a
 * bare key, read from the General sheet, or a 'Sheet::key' pair; they fetch the text through
 * Language and apply its substitutions. LocWithParams then fills '{name}' or '{name,Format}' tags
 * from a dictionary, using one LocalizationToken per tag. The milestone methods map specific
 * content ids to fixed phylum, class and order strings and send them through Milestone to
 * ServiceLocator.Stats; ids they do not list send nothing. LangConstants gathers the sheet and
 * format names that are used as string keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Describes one '{...}' tag found in a template. Name is the key looked up in the caller's
/// dictionary, Format chooses how the value is rendered, ReplaceTarget is the exact tag text
/// including braces, and Supplied records that the tag has been replaced.
/// </summary>
public class LocalizationToken
{
    public string Name;
    public string Format;
    public string ReplaceTarget;
    public bool Supplied;

    /// <summary>
    /// Replaces every occurrence of ReplaceTarget in source and returns the result; strings are
    /// immutable, so the caller must keep the returned value.
    /// </summary>
    public string DoSubstitution(string source, string param)
    {
        string substitution = null;

        switch (Format)
        {
            case "NumberFormat":
                // Convert.ToInt32 parses the text and throws on non-integer or out-of-range input.
                // The 'D' format prints plain digits with a leading minus for negatives and no
                // group separators, so '-1500' stays '-1500'.
                substitution = Convert.ToInt32(param).ToString("D");
                break;
            // Every other format, including StringFormat and DateFormat, inserts the value
            // unchanged.
            default:
                // DEFAULT is a STRING
                substitution = param;
                break;
        }

        string ret = source.Replace(ReplaceTarget, substitution);
        Supplied = true;
        return ret;
    }

    public string DoEmptyReplacement(string source)
    {
        // Used for tags the caller did not supply, so the gap shows as '???' in the text instead
        // of a raw tag.
        string ret = source.Replace(ReplaceTarget, "???");
        Supplied = true;
        return ret;
    }
}

/// <summary>
/// Sheet names are passed as the sheet argument of Loc and HasKey. Format names may follow a comma
/// inside a template tag.
/// </summary>
public class LangConstants
{
    public const string GENERAL_SHEET = "General";
    public const string BUILDINGS_SHEET = "Buildings";
    public const string CLASSES_SHEET = "Classes";
    public const string CARDS_SHEET = "Cards";
    public const string GEAR_SHEET = "Gear";
    public const string RESOURCE_SHEET = "Resources";
    public const string RESEARCH_SHEET = "Research";
    public const string ACHIEVEMENT_SHEET = "Achievements";
    public const string ABILITIES_SHEET = "Abilities";
    public const string NOTIFICATIONS_SHEET = "Notifications";
    public const string ABILITY_DESC_SHEET = "Ability Descriptions";
    public const string ITEMS_SHEET = "Items";
    public const string JOBS_SHEET = "Jobs";
    public const string MAP_SHEET = "Maps";
    public const string MARKET_SHEET = "MarketItems";
    public const string MISSION_SHEET = "Missions";

    public const string STRING_FORMAT = "StringFormat";
    public const string NUMBER_FORMAT = "NumberFormat";
    public const string DATE_FORMAT = "DateFormat";

    public const string TRAIN_TITLE_SHEET = "Train Titles";
    public const string TRAIN_DESC_SHEET = "Train Descriptions";
    public const string TRAIT_SHEET = "Traits";
    public const string EVENTS_SHEET = "Events";
    public const string LEADERBOARD_SHEET = "Leaderboards";
    public const string LEADERBOARD_REWARDS_SHEET = "Leaderboard Rewards";
    public const string SYSTEM_SHEET = "System";
    public const string LIMITED_TIME_OFFERS_SHEET = "LimitedTimeOffers";
    public const string QUESTS_SHEET = "Quests";
}

public class JB
{
    // return the localized string value, given the key

    public static string Loc(string key)
    {
        // A null key yields an error string instead of throwing.
        if (key == null)
        {
            return "ERROR: NULL KEY";
        }

        if (key.Contains("::"))
        {
            // Split keeps every piece, but only the first two are read: 'Quests::intro_01' looks
            // up 'intro_01' in the Quests sheet, and for 'a::b::c' the sheet is 'a' and the key is
            // 'b'.
            string[] keyPair = key.Split(new string[] { "::" }, StringSplitOptions.None);
            return Loc(keyPair[1], keyPair[0]);
        }
        else
        {
            return Loc(key, "General");
        }
    }

    /// <summary>
    /// Sends a milestone for the one listed quest id only; other ids, null and empty send nothing.
    /// </summary>
    public static void QuestStartMilestone(string questId)
    {
        if (String.IsNullOrEmpty(questId))
        {
            return;
        }

        switch (questId)
        {
            case "e_quest_003_mq01_02":
                Milestone("quest", "start", "staffing1", null, null);
                break;
        }
    }

    /// <summary>
    /// Tries the Classes, Resources, Items and General sheets in that order and localizes from the
    /// first sheet that has the key. If no sheet has it, the raw template id is returned, so the
    /// caller still gets text.
    /// </summary>
    public static string GetEntityFriendlyName(string entityTemplateId)
    {
        if (HasKey(entityTemplateId, "Classes"))
            return Loc(entityTemplateId, "Classes");

        if (HasKey(entityTemplateId, "Resources"))
            return Loc(entityTemplateId, "Resources");
        
        if (HasKey(entityTemplateId, "Items"))
            return Loc(entityTemplateId, "Items");

        if (HasKey(entityTemplateId, "General"))
            return Loc(entityTemplateId, "General");

        return entityTemplateId;
    }

    public static void OnFrameEnd(TimeoutHandler cb)
    {
        ServiceLocator.CoroutineEngine.WaitTillEndOfFrame(cb);
    }

    /// <summary>
    /// Schedules through a 0.01-second timeout, unlike OnFrameEnd, which waits for the end of the
    /// current frame.
    /// </summary>
    public static void OnNextFrame(TimeoutHandler cb)
    {
        ServiceLocator.CoroutineEngine.SetTimeout(0.01f, cb);
    }

    // Building Update
    public static void BuildingUpgradeMilestone(string buildingId)
    {
        if (String.IsNullOrEmpty(buildingId))
        {
            return;
        }

        // Each listed building id maps to a fixed upgrade order. The three training houses are
        // passed on to HouseOfXUpgradeMilestone, which works out their order from the map.
        switch (buildingId)
        {
            case "e_building_coinmine_01":
                Milestone("building", "upgraded", "mine1", null, null);
                break;

            case "e_building_rig_01":
                Milestone("building", "upgraded", "well1", null, null);
                break;

            case "e_building_house_int_train_01":
            case "e_building_house_str_train_01":
            case "e_building_house_agi_train_01":
                HouseOfXUpgradeMilestone(buildingId);
                break;

            case "e_building_armysize_01":
                Milestone("building", "upgraded", "garrison1", null, null);
                break;

            case "e_building_guildhall_02":
                Milestone("building", "upgraded", "guildhall2", null, null);
                break;

            case "e_building_gatehouse_01":
                Milestone("building", "upgraded", "gatehouse1", null, null);
                break;

            case "e_building_foodproducer_01":
                Milestone("building", "upgraded", "farm1", null, null);
                break;

            case "e_building_foodcapacity_01":
                Milestone("building", "upgraded", "silo1", null, null);
                break;

            case "e_building_guildhall_03":
                Milestone("building", "upgraded", "guildhall3", null, null);
                break;

            case "e_building_guildhall_04":
                Milestone("building", "upgraded", "guildhall4", null, null);
                break;

            case "e_building_guildhall_05":
                Milestone("building", "upgraded", "guildhall5", null, null);
                break;

            case "e_building_guildhall_06":
                Milestone("building", "upgraded", "guildhall6", null, null);
                break;

            case "e_building_guildhall_07":
                Milestone("building", "upgraded", "guildhall7", null, null);
                break;

            case "e_building_guildhall_08":
                Milestone("building", "upgraded", "guildhall8", null, null);
                break;

            case "e_building_guildhall_09":
                Milestone("building", "upgraded", "guildhall9", null, null);
                break;

            case "e_building_guildhall_10":
                Milestone("building", "upgraded", "guildhall10", null, null);
                break;

            case "e_building_guildhall_11":
                Milestone("building", "upgraded", "guildhall11", null, null);
                break;

            case "e_building_guildhall_12":
                Milestone("building", "upgraded", "guildhall12", null, null);
                break;

            case "e_building_guildhall_13":
                Milestone("building", "upgraded", "guildhall13", null, null);
                break;

            case "e_building_guildhall_14":
                Milestone("building", "upgraded", "guildhall14", null, null);
                break;

            case "e_building_guildhall_15":
                Milestone("building", "upgraded", "guildhall15", null, null);
                break;
        }
    }

    /// <summary>
    /// Counts the upgraded house as 1 and adds 1 for each of the other two houses whose base
    /// building is on GameState.Map, giving houseofx_1 to houseofx_3. For example, upgrading the
    /// int house while only the str base exists gives 'houseofx_2'. GameState.Map must be set
    /// first. Any other id still runs the three HasBuilding checks but sends nothing.
    /// </summary>
    public static void HouseOfXUpgradeMilestone(string entityId)
    {
        bool hasStrBase = GameState.Map.HasBuilding("e_building_house_str_train_base");
        bool hasAgiBase = GameState.Map.HasBuilding("e_building_house_agi_train_base");
        bool hasIntBase = GameState.Map.HasBuilding("e_building_house_int_train_base");

        if (entityId == "e_building_house_int_train_01")
        {
            int baseCount = 1;

            if (hasStrBase)
                baseCount++;

            if (hasAgiBase)
                baseCount++;

            string milestoneHouseOfX = "houseofx_" + baseCount;
            Milestone("building", "upgraded", milestoneHouseOfX, null, null);
        }

        if (entityId == "e_building_house_str_train_01")
        {
            int baseCount = 1;

            if (hasIntBase)
                baseCount++;

            if (hasAgiBase)
                baseCount++;

            string milestoneHouseOfX = "houseofx_" + baseCount;
            Milestone("building", "upgraded", milestoneHouseOfX, null, null);
        }

        if (entityId == "e_building_house_agi_train_01")
        {
            int baseCount = 1;

            if (hasIntBase)
                baseCount++;

            if (hasStrBase)
                baseCount++;

            string milestoneHouseOfX = "houseofx_" + baseCount;
            Milestone("building", "upgraded", milestoneHouseOfX, null, null);
        }
    }

    /// <summary>
    /// Keys arrive in full 'Sheet::key' form, so each case includes the Quests prefix; a bare key
    /// would not match.
    /// </summary>
    public static void NarrativeDisplayMilestone(string locKey)
    {
        if (String.IsNullOrEmpty(locKey))
        {
            return;
        }

        switch (locKey)
        {
            case "Quests::e_uxscript_combat_ftue_01_intro_02_01_f":
                Milestone("narrative", "combat", "use_althea", null, null);
                break;

            case "Quests::e_uxscript_combat_ftue_01_intro_02_02_m":
                Milestone("narrative", "combat", "use_darrow", null, null);
                break;

            case "Quests::e_uxscript_combat_ftue_01_intro_02_03_f":
                Milestone("narrative", "combat", "use_peridel", null, null);
                break;
        }
    }

    /// <summary>
    /// Milestones are sent when the listed UX scripts start. EndUXScriptMilestone covers a
    /// different set of scripts and sends when they end.
    /// </summary>
    public static void StartUXScriptMilestone(string scriptEntityTemplateId)
    {
        if (String.IsNullOrEmpty(scriptEntityTemplateId))
        {
            return;
        }

        switch (scriptEntityTemplateId)
        {
            case "e_uxscript_info_01":
                Milestone("narrative", "town", "build_portal", null, null);
                break;

            case "e_uxscript_info_05":
                Milestone("narrative", "town", "build_mine", null, null);
                break;

            case "e_uxscript_info_07":
                Milestone("narrative", "town", "start_recruit", null, null);
                break;

            case "e_uxscript_info_02":
                Milestone("narrative", "town", "build_archon_well", null, null);
                break;

            case "e_uxscript_info_08":
                Milestone("narrative", "town", "build_house_1", null, null);
                break;

            case "e_uxscript_info_06":
                Milestone("narrative", "town", "build_garrison", null, null);
                break;

            case "e_uxscript_ftue_complete":
                Milestone("narrative", "combat", "ftue3_start", null, null);
                break;

            case "e_uxscript_ftuequest_03":
                Milestone("narrative", "town", "ftue3_town_loaded", null, null);
                break;
        }
    }

    public static void EndUXScriptMilestone(string scriptEntityTemplateId)
    {
        if (String.IsNullOrEmpty(scriptEntityTemplateId))
        {
            return;
        }

        switch (scriptEntityTemplateId)
        {
            case "e_uxscript_PVP_tutorial_01":
                Milestone("narrative", "combat", "ftue1_start", null, null);
                break;

            case "e_uxscript_003_mq03_03_a":
                Milestone("narrative", "combat", "ftue2_start", null, null);
                break;

            case "e_uxscript_PVP_tutorial_02_a":
                Milestone("combat", "use_ability", "althea", null, null);
                break;

            case "e_uxscript_PVP_tutorial_02_c":
                Milestone("combat", "use_ability", "darrow", null, null);
                break;

            case "e_uxscript_PVP_tutorial_02_e":
                Milestone("combat", "use_ability", "peridel", null, null);
                break;

            case "e_uxscript_build_portal":
                Milestone("building", "upgraded", "portal", null, null);
                break;
        }
    }

    /// <summary>
    /// Both the script id and the UI element name must match a listed pair; an element not listed
    /// for that script sends nothing.
    /// </summary>
    public static void SpotlightUIMilestone(string scriptEntityTemplateId, string ui)
    {
        if (String.IsNullOrEmpty(scriptEntityTemplateId) || String.IsNullOrEmpty(ui))
        {
            return;
        }

        switch (scriptEntityTemplateId)
        {
            case "e_uxscript_buildarchonwell":
                if (ui == "BtnStore")
                {
                    Milestone("ui", "tapped", "open_shop_archon_well", null, null);
                }
                else if (ui == "Shop_e_building_rig_00")
                {
                    Milestone("ui", "tapped", "archon_well", null, null);
                }
                break;

            case "e_uxscript_ftuequest_03":
                if (ui == "BtnQuest")
                {
                    Milestone("ui", "tapped", "ftue3_quest_hud_button", null, null);
                }
                else if (ui == "CompleteButton")
                {
                    Milestone("ui", "tapped", "ftue3_quest_complete_button", null, null);
                }
                break;
        }
    }

    public static void SpotlightFixtureMilestone(string buildingId)
    {
        if (String.IsNullOrEmpty(buildingId))
        {
            return;
        }
    }

    public static void StartCombatMilestone(string combatEntityTemplateId)
    {
        if (String.IsNullOrEmpty(combatEntityTemplateId))
        {
            return;
        }

        switch (combatEntityTemplateId)
        {
            case "e_combat_ftue_attack":
                Milestone("combat", "start", "ftue1", null, null);
                break;

            case "e_combat_003_mq03_03":
                Milestone("combat", "start", "ftue2", null, null);
                break;

            case "e_combat_003_sq03_01":
                Milestone("combat", "start", "ftue3", null, null);
                break;
        }
    }

    /// <summary>
    /// The progress value is appended to the order, so progress 3 in the first FTUE combat gives
    /// 'ftue1_progress_3'.
    /// </summary>
    public static void CombatProgressMilestone(string combatEntityTemplateId, int progress)
    {
        if (String.IsNullOrEmpty(combatEntityTemplateId))
        {
            return;
        }

        switch (combatEntityTemplateId)
        {
            case "e_combat_ftue_attack":
                Milestone("combat", "progress", "ftue1_progress_" + progress, null, null);
                break;

            case "e_combat_003_mq03_03":
                Milestone("combat", "progress", "ftue2_progress_" + progress, null, null);
                break;

            case "e_combat_003_sq03_01":
                Milestone("combat", "progress", "ftue3_progress_" + progress, null, null);
                break;
        }
    }

    /// <summary>
    /// Covers the same three FTUE combats as StartCombatMilestone and also reports the end of the
    /// first campaign combat, which has no start milestone here.
    /// </summary>
    public static void EndCombatMilestone(string combatEntityTemplateId)
    {
        if (String.IsNullOrEmpty(combatEntityTemplateId))
        {
            return;
        }

        switch (combatEntityTemplateId)
        {
            case "e_combat_ftue_attack":
                Milestone("combat", "end", "ftue1", null, null);
                break;

            case "e_combat_003_mq03_03":
                Milestone("combat", "end", "ftue2", null, null);
                break;

            case "e_combat_003_sq03_01":
                Milestone("combat", "end", "ftue3", null, null);
                break;

            case "e_combat_pve_campaign01_01":
                Milestone("combat", "end", "campaign1", null, null);
                break;
        }
    }

    /// <summary>
    /// Class, Order, Family and Genus default to null; every milestone method in this class passes
    /// null for Family and Genus.
    /// </summary>
    public static void Milestone(string Phylum, string Class = null, string Order = null, string Family = null, string Genus = null)
    {
        ServiceLocator.Stats.Milestone(Phylum, Class, Order, Family, Genus);
    }

    public static string Loc(string key, string sheet)
    {
        // When the dev-only doubling flag is on, the same text is returned twice with a space
        // between, so 'Attack' becomes 'Attack Attack'; Language.Get runs once for each copy.
        if (GameConstants.USE_DOUBLE_DOUBLE && GameConstants.ENVIRONMENT == "dev")
        {
            return Language.Get(key, sheet).ApplySubs() + " " + Language.Get(key, sheet).ApplySubs();
        }

        return Language.Get(key, sheet).ApplySubs();
    }

    public static bool HasKey(string key, string sheet = "General")
    {
        return Language.HasKey(key, sheet);
    }

    public static string LocWithParams(string key, Dictionary<string, string> sub)
    {
        // Handles 'Sheet::key' the same way as Loc, but key must be non-null because Contains is
        // called on it directly.
        if (key.Contains("::"))
        {
            string[] keyPair = key.Split(new string[] { "::" }, StringSplitOptions.None);
            return LocWithParams(keyPair[1], keyPair[0], sub);
        }
        else
        {
            return LocWithParams(key, "General", sub);
        }
    }

    public static string LocWithParams(string key, string sheet, Dictionary<string, string> sub)
    {
        // Tags are found in the template after ApplySubs has run, so only braces still present at
        // that point become tokens.
        string template = Language.Get(key, sheet).ApplySubs(); // pull the template for the sheet
        Dictionary<string, LocalizationToken> toFill = new Dictionary<string, LocalizationToken>();

        // Find out what tags are in the string and break into LocalizationTokens
        int start = -1;
        // A '{' records where a tag starts, and a later '{' before any '}' moves that start, so
        // only the last opening brace counts. A '}' seen before any '{' is ignored.
        for (int i = 0; i < template.Length; ++i)
        {
            if (template[i] == '{')
            {
                start = i;
            }
            else if (template[i] == '}')
            {
                if (start >= 0)
                {
                    string k = template.Substring(start, i - start + 1);
                    // The braces are removed and the inside trimmed. For example, '{
                    // count,NumberFormat }' gives ReplaceTarget '{ count,NumberFormat }', name
                    // 'count' and format 'NumberFormat'. A tag without a comma keeps StringFormat,
                    // and only the first two comma parts are read.
                    string token = k.Substring(1, k.Length - 2).Trim();
                    LocalizationToken tok = new LocalizationToken();
                    tok.ReplaceTarget = k;

                    string name = string.Empty;
                    string format = LangConstants.STRING_FORMAT;

                    if (token.Contains(","))
                    {
                        char[] comma = { ',' };
                        string[] toks = token.Split(comma);
                        name = toks[0];
                        format = toks[1];
                    }
                    else
                    {
                        name = token;
                    }

                    tok.Format = format;
                    tok.Name = name;
                    tok.Supplied = false;
                    // Keyed by name, so when the same name appears in several tags, the last tag
                    // found is kept.
                    toFill[name] = tok;
                }
            }
        }

        // Checking requested fills
        foreach (KeyValuePair<string, string> kvp in sub)
        {
            // Each supplied value replaces every occurrence of its tag. A supplied key with no
            // matching tag is only logged, and the text is left as it is.
            if (toFill.ContainsKey(kvp.Key))
            {
                template = toFill[kvp.Key].DoSubstitution(template, kvp.Value);
            }
            else
            {
                GameLog.info("[LOCALIZATION WARN] " + kvp.Key + " could not be substituted");
            }
        }

        // Any token the dictionary did not cover is logged as an error and shown as '???'. For
        // example, the template 'Gain {n} gold' with an empty dictionary returns 'Gain ??? gold'.
        foreach (KeyValuePair<string, LocalizationToken> kvp in toFill)
        {
            if (!kvp.Value.Supplied)
            {
                GameLog.error("[LOCALIZATION ERROR] " + kvp.Key + " token was not provided");
                template = toFill[kvp.Key].DoEmptyReplacement(template);
            }
        }

        // Doubling happens after substitution, so both copies show the filled values.
        if (GameConstants.USE_DOUBLE_DOUBLE && GameConstants.ENVIRONMENT == "dev")
        {
            return template + " " + template;
        }

        return template;
    }
}
