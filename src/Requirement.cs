/*
 * Models one data-driven condition and routes each operation on it to a static handler class
 * chosen by the Type string. Create builds an instance from a parsed dictionary, trimming the key
 * strings and leaving absent fields at their defaults. Check, CheckPossible, Delta, Process,
 * GetLocalizedString and CheckForProgress each switch on Type, and most of them pass the instance,
 * and sometimes the caller's ExtraData, to the matching handler. Handlers can read the public
 * fields and the lazily cached Params map built from ParamArray. RunComparison,
 * RunStringComparison and RunHeroCheck are static helpers that apply a CheckType to two values or
 * match a hero against a string.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class Requirement {

	/// <summary>
	/// Comparison operators understood by RunComparison; "&gt;" and "&lt;" are strict, so with a
	/// current value of 5 and a required 5, "&gt;" fails while "&gt;=" passes.
	/// </summary>
	public const string CHECK_TYPE_GE = ">";
	public const string CHECK_TYPE_LE = "<";
	public const string CHECK_TYPE_EQ = "==";
	public const string CHECK_TYPE_GTE = ">=";
	public const string CHECK_TYPE_LTE = "<=";
	
	/// <summary>
	/// Recognised ProcessType strings; ProcessType itself defaults to "Nothing", and Process
	/// dispatches on Type, not on this field.
	/// </summary>
	public const string PROCESS_TYPE_DECREMENT = "DecrementValue";
	public const string PROCESS_TYPE_INCREMENT = "IncrementValue";

	public const string ENABLED = "Enabled";
	public const string VISIBLE = "Visible";
 
	/// <summary>
	/// Type strings are matched exactly and case-sensitively by the dispatch switches after Create
	/// trims them; a dispatcher with no case for a type returns its default, such as false from
	/// Check, 0 from Delta or an empty string from GetLocalizedString.
	/// </summary>
	public const string COUNTER_REQUIREMENT = "CounterRequirement";
	public const string RESOURCE_REQUIREMENT = "ResourceRequirement";
	public const string CONSUME_RESOURCE_REQUIREMENT = "ConsumeResourceRequirement";
	public const string DELTA_COUNTER_REQUIREMENT = "DeltaCounterRequirement";
	public const string DELTA_RESOURCE_REQUIREMENT = "DeltaResourceRequirement";
	public const string BLESSED_BUILDING_REQUIREMENT = "BlessRequirement";
	public const string SCALING_CONSUME_RESOURCE_REQUIREMENT = "ScalingConsumeResourceRequirement";
	public const string TABLED_CONSUME_RESOURCE_REQUIREMENT = "TabledConsumeResourceRequirement";
	public const string TIME_SINCE_FIRST_OFFER_REQUIREMENT = "TimeSinceInitialOfferRequirement";
	public const string FLAG_REQUIREMENT = "FlagRequirement";
	public const string EVENT_ACTIVE_REQURIEMENT = "EventActiveRequirement";
	public const string ACHIEVEMENT_REQUIREMENT = "AchievementRequirement";
	public const string COMPLETE_ACHIEVEMENT_REQUIREMENT = "CompleteAchievementRequirement";
	public const string EVENT_REQUIREMENT = "EventRequirement";
	public const string CARD_RANK_REQUIREMENT = "CardRankRequirement";
	public const string CARD_LEVEL_REQUIREMENT = "CardLevelRequirement";
	public const string CARD_CLASS_REQUIREMENT = "CardClassRequirement";
	public const string CARD_AFFINITY_REQUIREMENT = "CardAffinityRequirement";
	public const string COMBAT_CONTEXT_REQUIREMENT = "CombatContextRequirement";
	public const string STATS_REQUIREMENT = "StatsRequirement";
	public const string TIMESTAMP_REQUIREMENT = "TimestampRequirement";
	public const string TICKER_REQUIREMENT = "TickerRequirement";
	public const string TICKER_WEEK_REQUIREMENT = "TickerWeekRequirement";
	public const string DAY_OF_WEEK_REQUIREMENT = "DayOfWeekRequirement";
	public const string TOTAL_SPEND_REQUIREMENT = "TotalSpendRequirement";
	public const string LOGICAL_VERSION_REQUIREMENT = "LogicalVersionRequirement";
    public const string USER_HAS_GUILD_REQUIREMENT = "UserHasGuildRequirement";
    public const string GUILD_MEMBERSHIP_REQUIREMENT = "GuildMembershipRequirement";
    public const string GUILD_LEVEL_REQUIREMENT = "GuildLevelRequirement";
    public const string GUILD_RESOURCE_REQUIREMENT = "GuildResourceRequirement";
    public const string GUILD_MAP_UNLOCKED_REQUIREMENT = "GuildMapUnlocked";
    public const string CARD_IN_DECK_REQUIREMENT = "CardInDeckRequirement";
    public const string ACCOUNT_LEVEL_REQUIREMENT = "AccountLevelRequirement";
	public const string HERO_LEVEL_REQUIREMENT = "HeroLevelRequirement";
	public const string HERO_TRAIT_REQUIREMENT = "HeroTraitRequirement";
	public const string HERO_REQUIREMENT = "HeroRequirement";
	public const string BUILDING_LEVEL_REQUIREMENT = "BuildingLevelRequirement";
	public const string BUILDINGS_OWNED_REQUIREMENT = "BuildingsOwnedRequirement";
	public const string CREATURE_OWNED_REQUIREMENT = "CreatureOwnedRequirement";
	public const string PLACE_BUILDING_REQUIREMENT = "PlaceBuildingRequirement";
	public const string UPGRADE_BUILDING_REQUIREMENT = "UpgradeBuildingRequirement";
	public const string ROSTER_REQUIREMENT = "RosterRequirement";
	public const string ROSTER_PROMOTE_REQUIREMENT = "RosterPromoteRequirement";
	public const string RECRUIT_HERO_REQUIREMENT = "RecruitHeroRequirement";
	public const string TRAIT_LEVEL_REQUIREMENT = "TraitLevelRequirement";
	public const string HERO_ATTACK_REQUIREMENT = "HeroAttackRequirement";
    public const string HERO_DEFEND_REQUIREMENT = "HeroDefendRequirement";
    public const string TENURE_REQUIREMENT = "TenureRequirement";
    public const string SEND_RECRUITER_REQUIREMENT = "SendRecruiterRequirement";
    public const string COMBAT_REQUIREMENT = "CombatRequirement";
	public const string COMBAT_ENTRY_REQUIREMENT = "CombatEntryRequirement";
	public const string COMBAT_ENTRY_STATS_REQUIREMENT = "CombatEntryStatsRequirement";
	public const string COMBAT_ENTRY_TEAM_REQUIREMENT = "CombatEntryTeamRequirement";
	public const string COMBAT_COUNTER_REQUIREMENT = "CombatCounterRequirement";
    public const string PORTAL_LEVEL_REQUIREMENT = "PortalLevelRequirement";
    public const string DEVICE_REQUIREMENT = "DeviceRequirement";
    public const string USER_ID_REQUIREMENT = "UserIdRequirement";
    public const string SCRATCH_CARD_REQUIREMENT = "ScratchCardRequirement";


	/// <summary>
	/// Name that a progress key must match in CheckForProgress; "Any" matches every key, and for
	/// SEND_RECRUITER_REQUIREMENT it holds a comma-separated list of substrings.
	/// </summary>
	public string CounterName = "counter_not_found";

	public const string COUNTER_IN_DB = "COUNTER_IN_DB";
	public const string COUNT_IN_GUILD = "COUNT_IN_GUILD";
	
	public string Type;
	/// <summary>
	/// A requirement whose data omits CheckType compares with "&gt;=", so a current value of 10
	/// against a Value of 10 passes.
	/// </summary>
	public string CheckType = CHECK_TYPE_GTE;
	public string ProcessType = "Nothing";
	
	/// <summary>
	/// Numeric fields stay 0 unless Create finds their key in the data.
	/// </summary>
	public double Value;
	public double ValueGrowth;
	public double Increment;
	
	public double NumChecks;

	public string StringValue;
	public string[] UIDList;
	public string LocKey;
	public string OrPairId;
	public string[] ExtraArguments;
	/// <summary>
	/// Flat key, value, key, value sequence; Create fills it from a Params object, and the Params
	/// property folds it back into a dictionary.
	/// </summary>
	public string[] ParamArray;

	public string EntityTemplateId;

	/** Build param caches. **/
	protected Dictionary<string, object> m_Parameters;
	/// <summary>
	/// Pairs each even index with the next one, so ["Level","3","Slot","1"] becomes {Level:"3",
	/// Slot:"1"}, and the values stay strings. A repeated key keeps its last value. ParamArray must
	/// have even length, because with an odd length the final i+1 read runs past the end and
	/// throws. A null ParamArray yields an empty map.
	/// </summary>
	public Dictionary<string, object> Params {
		get {
			if(m_Parameters == null) {
				m_Parameters = new Dictionary<string, object>();
				if(this.ParamArray != null) {
					for(int i = 0; i < ParamArray.Length; i += 2){
						m_Parameters[ParamArray[i]] = ParamArray[i+1];
					}
				}
			}
			return m_Parameters;
		}
	}

	/// <summary>
	/// Evaluates the requirement by handing it to the handler for its Type and returning that
	/// handler's answer; ExtraData is forwarded only to handlers that take context, and any Type
	/// without a case returns false.
	/// </summary>
	public bool Check(Dictionary<string,object> ExtraData = null)
	{
		bool result = false;
		
		switch(Type)
		{
		case COUNTER_REQUIREMENT:
			result = CounterRequirement.Check(this);
			break;
		case EVENT_ACTIVE_REQURIEMENT:
			result = EventActiveRequirement.Check(this, ExtraData);
			break;
		case FLAG_REQUIREMENT:
			result = FlagRequirement.Check(this);
			break;
		case RESOURCE_REQUIREMENT:
			result = ResourceRequirement.Check(this);
			break;
		case CONSUME_RESOURCE_REQUIREMENT:
			result = ConsumeResourceRequirement.Check(this);
			break;
		case COMBAT_CONTEXT_REQUIREMENT:
			result = CombatContextRequirement.Check(this, ExtraData);
			break;
		case BLESSED_BUILDING_REQUIREMENT:
			result = BlessedBuildingRequirement.Check(this, ExtraData);
			break;
		case DELTA_COUNTER_REQUIREMENT:
		// Both delta types share one handler here, although Delta and GetLocalizedString route
		// them differently.
		case DELTA_RESOURCE_REQUIREMENT:
			result = DeltaResourceRequirement.Check(this, ExtraData);
			break;
		case TABLED_CONSUME_RESOURCE_REQUIREMENT:
			result = TabledConsumeResourceRequirement.Check(this, ExtraData);
			break;
		case SCALING_CONSUME_RESOURCE_REQUIREMENT:
			result = ScalingConsumeResourceRequirement.Check(this, ExtraData);
			break;
		case ACHIEVEMENT_REQUIREMENT:
			result = AchievementRequirement.Check(this);
			break;
		case COMPLETE_ACHIEVEMENT_REQUIREMENT:
			result = CompleteAchievementRequirement.Check(this);
			break;
		case TIME_SINCE_FIRST_OFFER_REQUIREMENT:
			result = TimeSinceInitialOfferRequirement.Check(this);
			break;
		case TIMESTAMP_REQUIREMENT:
			result = TimestampRequirement.Check(this);
			break;
		case TICKER_REQUIREMENT:
			result = TickerRequirement.Check(this);
			break;
		case TICKER_WEEK_REQUIREMENT:
			result = TickerWeekRequirement.Check(this);
			break;
		case DAY_OF_WEEK_REQUIREMENT:
			result = DayOfWeekRequirement.Check(this);
			break;
		case TOTAL_SPEND_REQUIREMENT:
			result = TotalSpendRequirement.Check(this);
			break;
		case LOGICAL_VERSION_REQUIREMENT:
			result = LogicalVersionRequirement.Check(this);
			break;
		case GUILD_RESOURCE_REQUIREMENT:
	        result = GuildResourceRequirement.Check(this);
	        break;
        case GUILD_LEVEL_REQUIREMENT:
            result = GuildLevelRequirement.Check(this);
            break;
        case GUILD_MEMBERSHIP_REQUIREMENT:
            result = GuildMembershipRequirement.Check(this);
            break;
        case USER_HAS_GUILD_REQUIREMENT:
            result = UserHasGuildRequirement.Check(this);
            break;
		  case HERO_LEVEL_REQUIREMENT:
		    result = HeroLevelRequirement.Check(this, ExtraData);
		    break;
		  case ACCOUNT_LEVEL_REQUIREMENT:
			result = AccountLevelRequirement.Check(this);
			break;
		  case BUILDING_LEVEL_REQUIREMENT:
		    result = BuildingLevelRequirement.Check(this, ExtraData);
		    break;
		  case BUILDINGS_OWNED_REQUIREMENT:
		    result = BuildingsOwnedRequirement.Check(this);
		    break;
		  case PLACE_BUILDING_REQUIREMENT:
		  	result = PlaceBuildingRequirement.Check(this, ExtraData);
		  	break;
		  case UPGRADE_BUILDING_REQUIREMENT:
		    result = UpgradeBuildingRequirement.Check(this, ExtraData);
		    break;
		  case ROSTER_REQUIREMENT:
			result = RosterRequirement.Check(this);
			break;
		  case ROSTER_PROMOTE_REQUIREMENT:
			result = RosterPromoteRequirement.Check(this);
			break;
		  case TENURE_REQUIREMENT:
			result = TenureRequirement.Check(this);
			break;
		  case HERO_REQUIREMENT:
			result = HeroRequirement.Check(this, ExtraData);
			break;
		  case STATS_REQUIREMENT:
			result = StatsRequirement.Check(this, ExtraData);
			break;
		  case RECRUIT_HERO_REQUIREMENT:
			result = RecruitHeroRequirement.Check(this, ExtraData);
		    break;
		  case HERO_TRAIT_REQUIREMENT:
		    result = HeroTraitRequirement.Check(this, ExtraData);
		    break;
		case TRAIT_LEVEL_REQUIREMENT:
			result = TraitLevelRequirement.Check(this, ExtraData);
			break;
		case CREATURE_OWNED_REQUIREMENT:
			result = CreatureOwnedRequirement.Check(this);
			break;
		case HERO_ATTACK_REQUIREMENT:
			result = HeroAttackRequirement.Check(this, ExtraData);
			break;
        case HERO_DEFEND_REQUIREMENT:
            result = HeroDefendRequirement.Check(this, ExtraData);
            break;
        case SEND_RECRUITER_REQUIREMENT:
            result = SendRecruiterRequirement.Check(this, ExtraData);
            break;
		case COMBAT_REQUIREMENT:
			result = CombatRequirement.Check(this, ExtraData);
			break;
		case COMBAT_ENTRY_REQUIREMENT:
			result = CombatEntryRequirement.Check(this, ExtraData);
			break;
		case COMBAT_ENTRY_STATS_REQUIREMENT:
			result = CombatEntryStatsRequirement.Check(this, ExtraData);
			break;
		case COMBAT_ENTRY_TEAM_REQUIREMENT:
			result = CombatEntryTeamRequirement.Check(this, ExtraData);
			break;
		case COMBAT_COUNTER_REQUIREMENT:
			result = CombatCounterRequirement.Check(this, ExtraData);
			break;
        case DEVICE_REQUIREMENT:
            result = DeviceRequirement.Check(this);
            break;
        case USER_ID_REQUIREMENT:
            result = UserIdRequirement.Check(this);
            break;
        case SCRATCH_CARD_REQUIREMENT:
            result = ScratchCardRequirement.Check(this);
            break;
		}
		
		return result;
    }

	// Performs only the "possible" part of a check
	//	  currently only supported for ticker
	public bool CheckPossible(Dictionary<string,object> ExtraData)
	{
		// Defaults to true, so a type with no partial check never blocks; ExtraData is accepted
		// but not forwarded to the ticker handler.
		bool result = true;
		
		switch(Type)
		{
		case TICKER_REQUIREMENT:
			result = TickerRequirement.CheckPossible(this);
			break;
		}
		
		return result;
	}

	/// <summary>
	/// Returns the handler's numeric delta for the Type, or 0 when no case matches;
	/// DELTA_COUNTER_REQUIREMENT has no case here and so yields 0, unlike in Check.
	/// </summary>
	public double Delta(Dictionary<string,object> ExtraData) {
		double result = 0;
		
		switch(Type)
		{
		case COUNTER_REQUIREMENT:
			result = CounterRequirement.Delta(this);
			break;
		case FLAG_REQUIREMENT:
			result = FlagRequirement.Delta(this);
			break;
		case RESOURCE_REQUIREMENT:
			result = ResourceRequirement.Delta(this);
			break;
		case CONSUME_RESOURCE_REQUIREMENT:
			result = ConsumeResourceRequirement.Delta(this);
			break;
		case DELTA_RESOURCE_REQUIREMENT:
			result = DeltaResourceRequirement.Delta(this, ExtraData);
			break;
		case SCALING_CONSUME_RESOURCE_REQUIREMENT:
			result = ScalingConsumeResourceRequirement.Delta(this, ExtraData);
			break;
		case TABLED_CONSUME_RESOURCE_REQUIREMENT:
			result = TabledConsumeResourceRequirement.Delta(this, ExtraData);
			break;
		case ACHIEVEMENT_REQUIREMENT:
			result = AchievementRequirement.Delta(this);
			break;
		case COMPLETE_ACHIEVEMENT_REQUIREMENT:
			result = CompleteAchievementRequirement.Delta(this);
			break;
		case TIMESTAMP_REQUIREMENT:
			result = TimestampRequirement.Delta(this);
			break;
		case DAY_OF_WEEK_REQUIREMENT:
			result = DayOfWeekRequirement.Delta(this);
			break;
		case TICKER_REQUIREMENT:
			result = TickerRequirement.Delta(this);
			break;
		case LOGICAL_VERSION_REQUIREMENT:
			result = LogicalVersionRequirement.Delta(this);
			break;
		case GUILD_RESOURCE_REQUIREMENT:
            result = GuildResourceRequirement.Delta(this);
            break;
        case GUILD_LEVEL_REQUIREMENT:
            result = GuildLevelRequirement.Delta(this);
            break;
        case GUILD_MEMBERSHIP_REQUIREMENT:
            result = GuildMembershipRequirement.Delta(this);
            break;
        case USER_HAS_GUILD_REQUIREMENT:
            result = UserHasGuildRequirement.Delta(this);
            break;
		case HERO_LEVEL_REQUIREMENT:
		    result = HeroLevelRequirement.Delta(this, ExtraData);
		    break;
		case ACCOUNT_LEVEL_REQUIREMENT:
			result = AccountLevelRequirement.Delta(this);
			break;
		case CREATURE_OWNED_REQUIREMENT:
			result = CreatureOwnedRequirement.Delta(this);
			break;
		case BUILDING_LEVEL_REQUIREMENT:
			result = BuildingLevelRequirement.Delta(this, ExtraData);
			break;
		case SCRATCH_CARD_REQUIREMENT:
			result = ScratchCardRequirement.Delta(this);
			break;
		}
		
		return result;
	}

	/// <summary>
	/// Applies side effects only for the three consume-resource types and does nothing for the
	/// rest; it does not call Check first, so callers decide whether the requirement holds before
	/// consuming.
	/// </summary>
	public void Process(Dictionary<string,object> ExtraData = null) {
		
		switch(Type)
		{
		case CONSUME_RESOURCE_REQUIREMENT:
			ConsumeResourceRequirement.Process(this);
			break;
		case TABLED_CONSUME_RESOURCE_REQUIREMENT:
			TabledConsumeResourceRequirement.Process(this, ExtraData);
			break;
		case SCALING_CONSUME_RESOURCE_REQUIREMENT:
			ScalingConsumeResourceRequirement.Process(this, ExtraData);
			break;
		}
	}

	/**
	 * Get Localization Substition list, used for appending botht he class specific and generic vars sets.
	 **/
	protected Dictionary<string,string> GetLocSubs(Dictionary<string,object> ExtraData = null) {
		// Returns handler-built substitutions for the four types that have a case and a new empty
		// dictionary otherwise, so GetLocalizedString never passes null to JB.LocWithParams.
		switch(Type) {
		case BUILDING_LEVEL_REQUIREMENT:
			return BuildingLevelRequirement.GetLocSubs(this);
		case BUILDINGS_OWNED_REQUIREMENT:
			return BuildingsOwnedRequirement.GetLocSubs(this);
		case COUNTER_REQUIREMENT:
			return CounterRequirement.GetLocSubs(this);
		case HERO_LEVEL_REQUIREMENT:
			return HeroLevelRequirement.GetLocSubs(this, ExtraData);
		}
		return new Dictionary<string, string>();
	}
	
	// In a lot of cases the value and name count as subs.
	public string GetLocalizedString(Dictionary<string,object> ExtraData = null) {
		// A non-empty LocKey wins over the type-specific text: the key is localised with the
		// GetLocSubs values and returned at once. Otherwise the Type handler builds the text, and
		// an unmatched Type returns an empty string.
		string result = string.Empty;

		if( !string.IsNullOrEmpty(this.LocKey) ) {
			result = JB.LocWithParams(LocKey, GetLocSubs(ExtraData));
			return result;
		}

		switch(Type) {
			// Delta counters reuse the plain counter text.
			case DELTA_COUNTER_REQUIREMENT:
			case COUNTER_REQUIREMENT:
				result = CounterRequirement.GetLocalizedString(this);
				break;
			case FLAG_REQUIREMENT:
				result = FlagRequirement.GetLocalizedString(this);
				break;
			case RESOURCE_REQUIREMENT:
				result = ResourceRequirement.GetLocalizedString(this);
				break;
			case CONSUME_RESOURCE_REQUIREMENT:
				result = ConsumeResourceRequirement.GetLocalizedString(this);
				break;
			case DELTA_RESOURCE_REQUIREMENT:
				result = DeltaResourceRequirement.GetLocalizedString(this);
				break;
			case TABLED_CONSUME_RESOURCE_REQUIREMENT:
				result = TabledConsumeResourceRequirement.GetLocalizedString(this, ExtraData);
				break;
			case SCALING_CONSUME_RESOURCE_REQUIREMENT:
				result = ScalingConsumeResourceRequirement.GetLocalizedString(this, ExtraData);
				break;
			case ACHIEVEMENT_REQUIREMENT:
				result = AchievementRequirement.GetLocalizedString(this);
				break;
			case COMPLETE_ACHIEVEMENT_REQUIREMENT:
				result = CompleteAchievementRequirement.GetLocalizedString(this);
				break;
			case TIMESTAMP_REQUIREMENT:
				result = TimestampRequirement.GetLocalizedString(this);
				break;
			case TICKER_REQUIREMENT:
				result = TickerRequirement.GetLocalizedString(this);
				break;
			case TICKER_WEEK_REQUIREMENT:
				result = TickerWeekRequirement.GetLocalizedString(this);
				break;
			case DAY_OF_WEEK_REQUIREMENT:
				result = DayOfWeekRequirement.GetLocalizedString(this);
				break;
			case TOTAL_SPEND_REQUIREMENT:
				result = TotalSpendRequirement.GetLocalizedString(this);
				break;
			case GUILD_RESOURCE_REQUIREMENT:
				result = GuildResourceRequirement.GetLocalizedString(this);
				break;
			case GUILD_LEVEL_REQUIREMENT:
				result = GuildLevelRequirement.GetLocalizedString(this);
				break;
			case GUILD_MEMBERSHIP_REQUIREMENT:
				result = GuildMembershipRequirement.GetLocalizedString(this);
				break;
			case USER_HAS_GUILD_REQUIREMENT:
				result = UserHasGuildRequirement.GetLocalizedString(this);
				break;
			case HERO_LEVEL_REQUIREMENT:
				result = HeroLevelRequirement.GetLocalizedString(this, ExtraData);
				break;
			case ACCOUNT_LEVEL_REQUIREMENT:
				result = AccountLevelRequirement.GetLocalizedString(this);
				break;
			case BUILDING_LEVEL_REQUIREMENT:
				result = BuildingLevelRequirement.GetLocalizedString(this);
				break;
			case BUILDINGS_OWNED_REQUIREMENT:
				result = BuildingsOwnedRequirement.GetLocalizedString(this);
				break;
			case UPGRADE_BUILDING_REQUIREMENT:
				result = UpgradeBuildingRequirement.GetLocalizedString(this);
				break;
			case PLACE_BUILDING_REQUIREMENT:
				result = PlaceBuildingRequirement.GetLocalizedString(this);
				break;
			case ROSTER_REQUIREMENT:
				result = RosterRequirement.GetLocalizedString(this, ExtraData);
				break;
			case ROSTER_PROMOTE_REQUIREMENT:
				result = RosterPromoteRequirement.GetLocalizedString(this);
				break;
			case HERO_REQUIREMENT:
				result = HeroRequirement.GetLocalizedString(this);
				break;
			case RECRUIT_HERO_REQUIREMENT:
				result = RecruitHeroRequirement.GetLocalizedString(this);
				break;
			case HERO_TRAIT_REQUIREMENT:
				result = HeroTraitRequirement.GetLocalizedString(this);
				break;
			case CREATURE_OWNED_REQUIREMENT:
				result = CreatureOwnedRequirement.GetLocalizedString(this);
				break;
			case HERO_ATTACK_REQUIREMENT:
				result = HeroAttackRequirement.GetLocalizedString(this);
				break;
			case HERO_DEFEND_REQUIREMENT:
				result = HeroDefendRequirement.GetLocalizedString(this);
				break;
			case COMBAT_REQUIREMENT:
				// COMBAT_REQUIREMENT takes its text from CombatPhaseRequirement, while Check sends
				// it to CombatRequirement.
				result = CombatPhaseRequirement.GetLocalizedString(this);
				break;
			case PORTAL_LEVEL_REQUIREMENT:
				result = PortalLevelRequirement.GetLocalizedString(this);
				break;
			case DEVICE_REQUIREMENT:
				result = DeviceRequirement.GetLocalizedString(this);
				break;
            case USER_ID_REQUIREMENT:
                result = UserIdRequirement.GetLocalizedString(this);
                break;
            case SCRATCH_CARD_REQUIREMENT:
                result = ScratchCardRequirement.GetLocalizedString(this);
                break;
		}

		return result;
	}

	public void Initialize(Dictionary<string,object> data) {
		switch(Type) {
			default:
				break;
		}
	}

	/// <summary>
	/// For SEND_RECRUITER_REQUIREMENT, every comma-separated name in CounterName must occur
	/// somewhere in key, so "hero,sent" matches "hero_sent" but not "hero_idle". The pieces are not
	/// trimmed, so a space after a comma becomes part of the substring. Other types need key to
	/// equal CounterName exactly, or CounterName to be "Any".
	/// </summary>
	public bool CheckForProgress(string key) {
		switch(Type) {
			case SEND_RECRUITER_REQUIREMENT: {
				string[] counters = CounterName.Split(new char[] { ',' });
				foreach (string counter in counters) {
					if (!key.Contains(counter)) { return false; }
				}
				return true;
			}
			default:
				return this.CounterName == key || this.CounterName == "Any";
		}
	}
	
	/// <summary>
	/// Builds a requirement from a parsed data dictionary, or returns null after logging when Type
	/// is absent. Absent keys leave the field defaults in place. Type, CheckType, ProcessType,
	/// OrPairId and CounterName must be strings, because each is trimmed after an as-cast.
	/// StringValue and LocKey are stored untrimmed.
	/// </summary>
	public static Requirement Create(Dictionary<string,object> data)
	{
		Requirement result = new Requirement();
		
		if(data.ContainsKey("Type"))
		{
			string type = data["Type"] as string;
			type = type.Trim();
			result.Type = type;
		}else{
			// Callers get null here and must handle it.
			GameLog.error("GOTTA HAVE A TYPE");
			return null;
		}
		
		if(data.ContainsKey("CheckType"))
		{
			string checktype = data["CheckType"] as string;
			checktype = checktype.Trim();
			result.CheckType = checktype;
		}
		
		if(data.ContainsKey("ProcessType"))
		{
			string processtype = data["ProcessType"] as string;
			processtype = processtype.Trim();
			result.ProcessType = processtype;
		}
		
		if(data.ContainsKey("Value"))
		{
			result.Value = System.Convert.ToDouble(data["Value"]);
		}
		
		if(data.ContainsKey("NumChecks"))
		{
			result.NumChecks = System.Convert.ToDouble(data["NumChecks"]);
		}
		
		if(data.ContainsKey("ValueGrowth"))
		{
			result.ValueGrowth = System.Convert.ToDouble(data["ValueGrowth"]);
		}
		
		if(data.ContainsKey("StringValue"))
		{
			result.StringValue = data["StringValue"] as string;
		}
		
		if(data.ContainsKey("LocKey"))
		{
			result.LocKey = data["LocKey"] as string;
		}
		
		if(data.ContainsKey("OrPairId"))
		{
			string pairid = data["OrPairId"] as string;
			pairid = pairid.Trim();
			result.OrPairId = pairid;
		}
		
		if(data.ContainsKey("Increment"))
		{
			result.Increment = System.Convert.ToDouble(data["Increment"]);
		}
		
		if(data.ContainsKey("CounterName"))
		{
			string countername = data["CounterName"] as string;
			countername = countername.Trim();
			result.CounterName = countername;
		}
		
		if(data.ContainsKey("EntityTemplateId")) {
			// Convert.ToString lets a numeric id be stored in its string form.
			result.EntityTemplateId = Convert.ToString(data["EntityTemplateId"]);
		}
		
		if(data.ContainsKey("ExtraArguments"))
		{
			// Only a List<object> is read; any other shape leaves the field null, and non-string
			// items become null entries in the array.
			List<object> args = data["ExtraArguments"] as List<object>;
			
			if(args != null)
			{
				List<string> tempArgs = new List<string>();
				
				foreach(object arg in args)
				{
					tempArgs.Add(arg as string);
				}
				
				result.ExtraArguments = tempArgs.ToArray();
			}
		}
		
		if(data.ContainsKey("UIDList")) {
			// Read with the same rules as ExtraArguments.
			List<object> args = data["UIDList"] as List<object>;
			
			if(args != null)
			{
				List<string> tempArgs = new List<string>();
				
				foreach(object arg in args)
				{
					tempArgs.Add(arg as string);
				}
				
				result.UIDList = tempArgs.ToArray();
			}
		}

		// Build the params array back up from the Dictionary format of the JSON.
		if(data.ContainsKey("Params")) {
			// The value must be a Dictionary<string, object> with non-null values, because the
			// loop calls ToString on each one; {"Level": 5} becomes ["Level", "5"], which the
			// Params property later turns back into {Level: "5"}.
			Dictionary<string, object> dict = data["Params"] as Dictionary<string, object>;
			List<string> final_params = new List<string>();
			foreach(KeyValuePair<string, object> kvp in dict) {
				final_params.Add(kvp.Key);
				final_params.Add(kvp.Value.ToString());
			}
			result.ParamArray = final_params.ToArray();
		}

		return result;
	}

	/// <summary>
	/// Applies checkType as currentValue OP reqValue and returns false for an unknown operator;
	/// "==" is exact double equality, so 0.1 + 0.2 compared with 0.3 fails.
	/// </summary>
	public static bool RunComparison(string checkType, double currentValue, double reqValue)
    {
		bool result = false;

        switch (checkType)
		{
		case CHECK_TYPE_GE: result = currentValue>reqValue; break;
		case CHECK_TYPE_LE: result = currentValue<reqValue; break;
		case CHECK_TYPE_EQ: result = currentValue==reqValue; break;
		case CHECK_TYPE_GTE: result = currentValue>=reqValue; break;
		case CHECK_TYPE_LTE: result = currentValue<=reqValue; break;
		default: break;
		}

		return result;
	}

	/// <summary>
	/// Only "==" is supported, as ordinal string equality; every other checkType, including the
	/// default "&gt;=", returns false, so string-based requirements need CheckType "==" in their
	/// data.
	/// </summary>
	public static bool RunStringComparison(string checkType, string currentValue, string reqValue)
    {
		bool result = false;

		switch(checkType) {
		case CHECK_TYPE_EQ: result = currentValue==reqValue; break;
		default: break;
		}

		return result;
	}

	/// <summary>
	/// Decides whether a hero matches reqValue by starting at true and applying tests in order,
	/// with later tests able to overwrite earlier ones. Gender words and a class name can set
	/// false; a primary-attribute match, a player-hero placeholder or a template tag equal to
	/// reqValue then set true again. For "FemaleWarrior", the hero needs Sex "Female" and a Class
	/// of "Warrior" in any letter case, unless a later test restores true.
	/// </summary>
	public static bool RunHeroCheck(EntityPersistentData heroData, string reqValue)
	{
		bool result = true;

		// The template is looked up by the hero's template id and must carry a StatisticsComponent
		// and a JuiceboxGameObjectComponent, both of which are used below.
		GameObject templateObject = ServiceLocator.EntityTemplates.getEntityTemplateByName(heroData.EntityTemplateId, false);
		StatisticsComponent hero = templateObject.GetComponent<StatisticsComponent>();

		if (reqValue.ToUpper() == "ANY") { result = true; }
		if (reqValue == heroData.EntityTemplateId) { result = true; }

		// FEMALE is removed before looking for MALE because "FEMALE" contains "MALE"; "Female"
		// therefore sets only checkFemale, and "Male" sets only checkMale.
		string genderString = reqValue.ToUpper().Replace("FEMALE", string.Empty);
		bool checkMale = genderString.Contains("MALE");
		bool checkFemale = reqValue.ToUpper().Contains("FEMALE");
		// Sex is compared case-sensitively against "Male" and "Female".
		if (checkMale == true && hero.Sex != "Male") { result = false; }
		if (checkFemale == true && hero.Sex != "Female") { result = false; }
		
		// Whatever remains after stripping ANY and the gender words is treated as a class;
		// "AnyMale" leaves an empty string, so no class test applies.
		string heroRequirementString = reqValue.ToUpper().Replace("ANY", string.Empty).Replace("FEMALE", string.Empty).Replace("MALE", string.Empty);
		string heroClass = hero.Class != null ? hero.Class : string.Empty;

		// A leftover that is neither the hero's class nor a case-insensitive match of reqValue
		// with the template id fails the hero.
		if (string.IsNullOrEmpty(heroRequirementString) == false && heroRequirementString != heroClass.ToUpper() && reqValue.ToUpper() != heroData.EntityTemplateId.ToUpper()) { result = false; }

		string heroPrimaryAttribute = hero.PrimaryAttribute != null ? hero.PrimaryAttribute : string.Empty;
		// This runs after the gender and class tests, so a matching primary attribute passes the
		// hero even if those tests failed.
		if (string.IsNullOrEmpty(heroPrimaryAttribute) == false && heroRequirementString == heroPrimaryAttribute.ToUpper()) { result = true; }

		// Placeholders are matched case-sensitively against the raw reqValue; they first fail the
		// class test above and pass only here, when the hero's EntityId is the player's initial or
		// second hero.
		if (reqValue == "<PLAYERHERO>" && heroData.EntityId == GameState.Player.InitialHero) { result = true; }
		if (reqValue == "<SECONDARYHERO>" && heroData.EntityId == GameState.Player.SecondHero) { result = true; }

		// A tag equal to reqValue passes the hero regardless of the earlier tests.
		List<string> tags = templateObject.GetComponent<JuiceboxGameObjectComponent>().Tags;
		if (tags.Contains(reqValue)) { result = true; }

		return result;
	}
}
