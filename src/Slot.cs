/*
 * Holds one combat character's slot state: grid and home position, HP kept in a SecureDictionary
 * keyed by the entity id, server loot and visual data, and a link to the scene GameObject that
 * backs its level, class, stats and audio.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Slot
{
    public GameObject CharacterChiclet = null;
    public int CaptureAttempts = 0;
    public int TeamId;
	public bool AnimAttacking = false;
	public int Direction = 0;
	public int gridI = -1;
    public int gridJ = -1;

    public float HomeX;
    public float HomeY;
	
    private SecureDictionary SecureDict;

    public bool ShowFilledHealthBar = false;

    private int m_currentHP = 0;

    /// <summary>
    /// The current hp.
    /// Note, set this AFTER you set the MaxHp if you are changing it.
    /// </summary>
    /// <value>The current hp.</value>
    public int CurrentHp
    {
        get {
            return SecureDict.getIntVal("currentHp");
        }
        // Setting HP also updates SortAsDead, so a value of 0 or below marks the slot as dead for
        // sorting.
        set {
          if(value <= 0)
          {
              SortAsDead = true;
          }
          else
          {
              SortAsDead = false;
          }
          // The secure store is created lazily with whatever EntityId holds at that moment, so
          // EntityId should be set before the first HP write.
          if(SecureDict == null)
          {
            SecureDict = new SecureDictionary(EntityId);
          }
          SecureDict.setIntVal("currentHp",value);
          m_currentHP = SecureDict.getIntVal("currentHp");
        }
    
    
  }

  public int MaxHp = 0;
  public int TransientDamage = 0; // damage that will get applied in a bit

  public int ActorId = 0;
  public bool RenderingIntroTween = false;

  public const string VISUAL_BOSS = "boss";
  public string VisualTreatment = null;

  // can be used to get to the underlying entity
  public string EntityId = null;

  // loot for this monster, if it was given one by the server
  public Dictionary<string, object> LootItem = null;

  // the active idle animation for curvy gobula king, for instance
  public string ActiveIdleAnimation = null;

  public bool SortAsDead = false;



  public void loadFromServerData(Dictionary<string, object> data)
  {

      // I have it's entity id
      EntityId = data["entityId"] as string;
      // The store is created right after EntityId is set and before HP is written below, so the HP
      // values go into the store keyed by this entity.
      if (SecureDict == null)
      {
          SecureDict = new SecureDictionary(EntityId);
      }


    // get it's hp
    if (data.ContainsKey("maxHP"))
    {
			// When maxHP is present the slot starts at full health, and actorId must then be
			// present too, because it is read without a key check.
			MaxHp = System.Convert.ToInt32(data["maxHP"]);
			CurrentHp = MaxHp;

			ActorId = System.Convert.ToInt32(data["actorId"]);
    }

    if (data.ContainsKey("VisualTreatment"))
    {
        VisualTreatment = data["VisualTreatment"].ToString();
    }

    if(data.ContainsKey("lootData"))
    {
        LootItem = DictionaryExtensions.GetSubtree( data, "lootData");
    }

     if(data.ContainsKey("showFilledHealthBar"))
     {
		ShowFilledHealthBar = System.Convert.ToBoolean(data["showFilledHealthBar"]);
     }
     else
     {
		 // A missing flag defaults to true rather than false.
		 ShowFilledHealthBar = true;
     }
  }

  public float GetRigScaleWithVisualTreatment()
  {
    // Only the boss treatment scales the rig, by 1.5; any other value or null gives 1.
    return (VisualTreatment == VISUAL_BOSS) ? 1.5f : 1;
  }

  private int deathPivot = 0;
  public bool IsPlayerOwned = false;
  public GameObject m_entityInstance = null;

  public bool Alive
  {
      get
      {
          return CurrentHp > 0;
      }
  }


  public List<Grant> DropGrants = new List<Grant>();

  /// <summary>
  /// Besides setting the instance, this is one of the paths that sets EntityId and the secure
  /// store; Level, ClassName, Stats and CharacterAudio all read from the instance it sets.
  /// </summary>
  public void loadFromEntity(GameObject entity)
  {
    // I have it's entity id
    EntityId = entity.GetEntityId();
    if (SecureDict == null)
    {
        SecureDict = new SecureDictionary(EntityId);
    }
    

    // store the instance
    EntityInstance = entity;
  }

  public GameObject EntityInstance {
        
      get {
          return m_entityInstance;
      }
      set {
          m_entityInstance = value;
      }
      
  }

  public int Level
  {
      get
      {
          return m_entityInstance.GetComponent<LevelUpComponent>().CurrentLevel;
      }
  }

  public string RarityAbbrvFull
  {
      get
      {
          return null;
      }
  }

  public string ClassName
  {
      get
      {
        return m_entityInstance.GetComponent<StatisticsComponent>().ClassFriendlyName;
      }
  }


  public Vector3 CharacterCenter
  {
      get
      {
          // Offsets the home point 100 units upward with z forced to 0, so home (10, 20) gives
          // (10, 120, 0).
          Vector3 returnVal = new Vector3(HomeX, HomeY, 0);
        returnVal.y += 100;
        returnVal.z = 0;
        return returnVal;
      }
  
    }
  
    /// <summary>
    /// The stats component for the character
    /// </summary>
    /// <value>The stats.</value>
    public StatisticsComponent Stats
    {
        get
        {
            return EntityInstance.GetComponent<StatisticsComponent>();
        }
    }

    public float HealthPercentage
    {
        get
        {
            // Float division, so 30 of 120 gives 0.25; a MaxHp of 0 gives infinity or NaN rather
            // than an exception.
            return (float)CurrentHp / (float)MaxHp;
        }
    }

    public CharacterAudioComponent CharacterAudio
    {
        get
        {
            return EntityInstance.GetComponent<CharacterAudioComponent>();
        }
    }


	public void Describe()
	{
		GameLog.debug( "================" );
		GameLog.debug( "Slot" );
		GameLog.debug( "================" );
	}
}
