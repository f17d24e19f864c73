/*
 * Holds a set of buffs loaded from component data and answers which of them apply.
 * InitializeComponent reads the "Effects" map, where each key is a context name and each value is
 * a list of buff definitions, into Buffs. GetAllBuffs and GetBuffsForContext group those
 * definitions by context through a lazily built cache. GetAllActiveBuffs instead works on clones
 * and merges matching buffs. DeriveBuildingName is a standalone helper that builds a localized
 * name from a template id.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class GlobalBuffComponent : BaseComponent {
  public const string BUFF_CONTEXT_ATTACK = "Attacker";
  public const string BUFF_CONTEXT_DEFEND = "Defender";
  public const string BUFF_CONTEXT_HARVEST = "Harvest";
  public const string BUFF_CONTEXT_BONUS = "Bonus";

  public const string BUFF_TYPE_ATTRIBUTE = "Attribute";
  public const string BUFF_TYPE_HARVEST_BONUS = "HarvestBonus";
  public const string BUFF_TYPE_PVP_GEM_BONUS = "PvPGemBonus";
  public const string BUFF_TYPE_PVP_RESOURCE_BONUS = "PvPResourceBonus";
  public const string BUFF_TYPE_PVP_ENERGY_BONUS = "PvPEnergyBonus";
  public const string BUFF_TYPE_PVP_ENERGY_RATE_BONUS = "PvPEnergyRateBonus";

  public Buff[] Buffs;
  public bool IsEventBuff;
  public List<string> DescriptionLocKeys;

  /// <summary>
  /// Built on the first GetAllBuffs call and never rebuilt, so it only reflects the Buffs array as
  /// it was at that time.
  /// </summary>
  private Dictionary<string, List<Buff>> m_CachedBuffs;

  public GlobalBuffComponent() : base() {
  }

  public Dictionary<string, List<Buff>> GetAllBuffs() {
    if( m_CachedBuffs == null ) {
      m_CachedBuffs = new Dictionary<string, List<Buff>>();
      for(int i = 0; i < Buffs.Length; i++) {
        if( !m_CachedBuffs.ContainsKey( Buffs[i].BuffContext ) ) {
          m_CachedBuffs[ Buffs[i].BuffContext ] = new List<Buff>();
        }
        m_CachedBuffs[ Buffs[i].BuffContext ].Add( Buffs[i] );
      }
    }

    return m_CachedBuffs;
  }

  /// <summary>
  /// Tries the id itself, then id + "_title". Otherwise it expects at least six '_'-separated
  /// parts: "a_b_c_T_P_V" yields type T, prefix P and variant V.
  /// </summary>
  public static string DeriveBuildingName(string entityTemplateId) {

    if( JB.HasKey(entityTemplateId, "Buildings") ) {
      return JB.Loc(entityTemplateId, "Buildings");
    }

    if( JB.HasKey( entityTemplateId + "_title", "Buildings" ) ) {
      return JB.Loc(entityTemplateId + "_title", "Buildings");
    }

    string prefix = null;
    string variant = string.Empty;
    string type = string.Empty;
    string[] parts = entityTemplateId.Split('_');
    string typeKey = parts[3];
    string prefixKey = parts[4];
    string variantKey = parts[5];

    string prefixLockey = "idol_prefix_" + prefixKey;
    if( JB.HasKey( prefixLockey, "Buildings") ) {
      prefix = JB.Loc( prefixLockey, "Buildings" );
    }

    string typeLockey = "idol_type_" + typeKey;
    if( JB.HasKey( typeLockey, "Buildings") ) {
      type = JB.Loc( typeLockey, "Buildings" );
    }

    string variantLockey = "idol_variant_" + variantKey;
    if( JB.HasKey( variantLockey, "Buildings") ) {
      variant = JB.Loc( variantLockey, "Buildings" );
    }

    // The prefix stays null only when no prefix key exists, which selects the template without a
    // prefix. A missing type or variant becomes an empty string instead.
    if( prefix != null ) {
      return JB.LocWithParams("idol_description", "Buildings",
          Hash.Create("prefix", prefix, "variant", variant, "type", type));
    } else {
      return JB.LocWithParams("idol_description_no_prefix", "Buildings",
          Hash.Create("variant", variant, "type", type));
    }
  }

  public Dictionary<string, List<Buff>> GetAllActiveBuffs(Dictionary<string,object> ExtraData) {
    Dictionary<string, List<Buff>> Result = new Dictionary<string, List<Buff>>();

    // Event buffs give nothing unless the building exists, is non-null and its event is active.
    // When no BuildingID is supplied, this gate is skipped entirely.
    if ( IsEventBuff && null != ExtraData && ExtraData.ContainsKey( "BuildingID" ) ) {
      string BuildingId = ExtraData[ "BuildingID" ].ToString( );

      if ( !GameState.PlayerMap.Fixtures.ContainsKey( BuildingId ) ||
           null == GameState.PlayerMap.Fixtures[ BuildingId ] ||
           !ServiceLocator.EventManager.IsEventActive( GameState.PlayerMap.Fixtures[ BuildingId ].EventState.EventId )) {
        return Result;
      }
      
    }

    for(int i = 0; i < Buffs.Length; i++) {
      // A clone is used so that summing Amount below never changes the stored definitions.
      Buff b = Buffs[i].Clone();
      if ( b.IsActive( ExtraData ) ) {
        if ( !Result.ContainsKey( Buffs[ i ].BuffContext ) ) {
          Result[ Buffs[ i ].BuffContext ] = new List<Buff>( );
        }

        //SE-1000: Skip duplicating buffs and combine them in the dictionary
        bool duplicate = false;
        // Buffs with the same type, attribute and value type are added into the existing entry.
        // For example, two +5 buffs become one +10.
        foreach(Buff tempBuff in Result[ b.BuffContext ]) {
          if(tempBuff.BuffType == b.BuffType && tempBuff.TargetAttribute == b.TargetAttribute && tempBuff.ValueType == b.ValueType) {
            tempBuff.Amount += b.Amount;
            duplicate = true;
          }
        }

        if(!duplicate) {
          Result[ Buffs[ i ].BuffContext ].Add( b );
        }

      }
    }
    return Result;
  }

  /// <summary>
  /// Returns the original cached buffs rather than clones, and does not merge duplicates.
  /// </summary>
  public List<Buff> GetBuffsForContext(string context, Dictionary<string,object> ExtraData) {
    List<Buff> result = new List<Buff>();
    Dictionary<string, List<Buff>> buffs = GetAllBuffs();
    if(buffs.ContainsKey(context)) {
      foreach(Buff b in buffs[context]) {
        if(b.IsActive(ExtraData)) {
          result.Add(b);
        }
      }
    }
    return result;
  }

  /// <summary>
  /// Effects entries that are not dictionaries are skipped. Without Effects, Buffs becomes an empty
  /// array.
  /// </summary>
  override public void InitializeComponent(string entityName, Dictionary<string, object> componentData) {
    List<Buff> buffList = new List<Buff>();
    if ( componentData.ContainsKey( "Effects" ) ) {
      Dictionary<string,object> effectsHash = componentData.GetSubtree( "Effects" );
      foreach( KeyValuePair<string,object> pair in effectsHash ) {
        string buffContext = pair.Key;
        List<object> list = pair.Value as List<object>;
        foreach( object entry in list ) {
          var definition = entry as Dictionary<string,object>;
          if( definition != null ) {
            Buff b = Buff.LoadBuff(buffContext, definition );
            buffList.Add( b );
          }
        }
      }
    }

    Buffs = buffList.ToArray();
    DescriptionLocKeys = new List<string>();
    if( componentData.ContainsKey( "DescriptionLocKeys" ) ){
      List<object> descKeyList = componentData["DescriptionLocKeys"] as List<object>;
        foreach( object entry in descKeyList ) {
          DescriptionLocKeys.Add( entry as string );
        }
    }

    base.InitializeComponent(entityName, componentData);
  }
}
