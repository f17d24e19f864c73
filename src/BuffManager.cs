/*
 * Collects buffs from the GlobalBuffComponent on each fixture's entity template and turns them
 * into description strings or adjusted numbers. Templates are looked up by each fixture's
 * EntityTemplateId, and the component's GetAllActiveBuffs returns buffs grouped under category
 * keys such as "Harvest" or "Bonus". The map-wide methods merge those groups across all fixtures.
 * The value methods then filter one group and add each buff to a base value, either as a fraction
 * of it or as a flat amount. Combat entries carry their own grouped GlobalBuffs, which the energy
 * and entry-attribute methods read directly.
 */
using System.Collections.Generic;

public class BuffManager {

	/// <summary>
	/// Works from the template alone, so no placed instance is needed. Each of the component's
	/// DescriptionLocKeys is passed to JB.Loc with "Buildings", and the results are kept in key
	/// order. A template without the component yields an empty list.
	/// </summary>
	public List<string> DescribeBuffsUsingLocKeys(string entityTemplateId) {
		List<string> descriptions = new List<string>();
		UnityEngine.GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId, false);
        GlobalBuffComponent globalBuff = template.GetComponent<GlobalBuffComponent>();
        if (globalBuff != null) {
        	foreach (string locKey in globalBuff.DescriptionLocKeys) {
        		descriptions.Add(JB.Loc(locKey, "Buildings"));
        	}
        }

        return descriptions;
	}

	/// <summary>
	/// Asks the component which buffs are active for this placed building, passing its EntityId
	/// under "BuildingID", and lets each Buff format itself against the building. Output follows
	/// dictionary enumeration order by category.
	/// </summary>
	public List<string> DescribeActiveBuffs(EntityPersistentData building) {
		List<string> descriptions = new List<string>();
		UnityEngine.GameObject buildingGO = ServiceLocator.EntityTemplates.getEntityTemplateByName(building.EntityTemplateId, false);
        GlobalBuffComponent globalBuff = buildingGO.GetComponent<GlobalBuffComponent>();
        Dictionary<string, object> additionalParams = new Dictionary<string, object>();
        additionalParams["BuildingID"] = building.EntityId;
        if (globalBuff != null) {
			Dictionary<string, List<Buff>> allActiveBuffs = globalBuff.GetAllActiveBuffs(additionalParams);
	        foreach (KeyValuePair<string, List<Buff>> kvp in allActiveBuffs) {
				string buffKey = kvp.Key;
				foreach (Buff buff in kvp.Value) {
					descriptions.Add(buff.Describe(building, globalBuff));
				}
	        }
        }
        

        return descriptions; 
	}

	/// <summary>
	/// Merges every fixture's active buffs into one dictionary keyed by category. If two fixtures
	/// each return one "Harvest" buff, the result holds a single "Harvest" list with both, in
	/// fixture enumeration order. Duplicates are kept, so they stack.
	/// </summary>
	public Dictionary<string, List<Buff>> GetAllActiveBuffs(Map map) {
		int totalActiveBuffs = 0;

		Dictionary<string, List<Buff>> allActiveBuffs = new Dictionary<string, List<Buff>>();
		Dictionary<string, object> additionalParams = new Dictionary<string, object>();
		foreach (KeyValuePair<string, EntityPersistentData> kvp in map.Fixtures) {
			UnityEngine.GameObject fixtureTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(kvp.Value.EntityTemplateId, false);
			GlobalBuffComponent globalBuff = fixtureTemplate.GetComponent<GlobalBuffComponent>();
			if (globalBuff != null) {
				// One parameter dictionary is reused across fixtures, so "BuildingID" is
				// overwritten before each call to name the current fixture.
				additionalParams["BuildingID"] = kvp.Key;
				Dictionary<string, List<Buff>> activeBuffs = globalBuff.GetAllActiveBuffs(additionalParams);
				foreach (KeyValuePair<string, List<Buff>> kvp2 in activeBuffs) {
					string buffKey = kvp2.Key; 
					if (!allActiveBuffs.ContainsKey(buffKey)) {
						allActiveBuffs[buffKey] = new List<Buff>();
					}
					foreach (Buff buff in kvp2.Value) {
						allActiveBuffs[buffKey].Add(buff);
						totalActiveBuffs++;
					}
				}
			}
		}
		return allActiveBuffs;
	}

	/// <summary>
	/// Lists descriptions only for event buffs on the combat player map. Non-event fixtures add
	/// nothing here, and an event fixture whose EventState.EventId is not active is skipped before
	/// its keys are read.
	/// </summary>
	public List<string> DescribeActiveEventBuffs() {
		List<string> descriptions = new List<string>();

		Map map = GameState.CombatPlayerMap;
		foreach (KeyValuePair<string, EntityPersistentData> kvp in map.Fixtures) {
			UnityEngine.GameObject fixtureTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(kvp.Value.EntityTemplateId, false);
			GlobalBuffComponent globalBuff = fixtureTemplate.GetComponent<GlobalBuffComponent>();
			if (globalBuff != null) {

				if (globalBuff.IsEventBuff == true && ServiceLocator.EventManager.IsEventActive(kvp.Value.EventState.EventId) == false) {
					continue;
				}

				if (globalBuff.IsEventBuff == true && globalBuff.DescriptionLocKeys != null) {
	        		foreach (string locKey in globalBuff.DescriptionLocKeys) {
	        			descriptions.Add(JB.Loc(locKey, "Buildings"));
	        		}
					
				}
			}
		}

		return descriptions;
		
	}

	/// <summary>
	/// Same merge as GetAllActiveBuffs, except each call also receives the actor's Data under
	/// "HeroData".
	/// </summary>
	public Dictionary<string, List<Buff>> GetAllActiveCombatBuffs(Map map, CombatEntryComponent actor) {
		int totalActiveBuffs = 0;
		// True when the PvP manager's CombatEntityTemplateId is null or empty; only then are
		// non-event buff fixtures included.
		bool isPvpInit = string.IsNullOrEmpty(ServiceLocator.PvpManager.CombatEntityTemplateId);

		Dictionary<string, List<Buff>> allActiveBuffs = new Dictionary<string, List<Buff>>();
		Dictionary<string, object> additionalParams = new Dictionary<string, object>();
		foreach (KeyValuePair<string, EntityPersistentData> kvp in map.Fixtures) {
			UnityEngine.GameObject fixtureTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(kvp.Value.EntityTemplateId, false);
			GlobalBuffComponent globalBuff = fixtureTemplate.GetComponent<GlobalBuffComponent>();
			if (globalBuff != null) {
				// We want all non-PVP buffs or event buffs when we are not in PVP
				if (isPvpInit || globalBuff.IsEventBuff) {
					additionalParams["BuildingID"] = kvp.Key;
					additionalParams["HeroData"] = actor.Data;
					Dictionary<string, List<Buff>> activeBuffs = globalBuff.GetAllActiveBuffs(additionalParams);
					foreach (KeyValuePair<string, List<Buff>> kvp2 in activeBuffs) {
						string buffKey = kvp2.Key; 
						if (!allActiveBuffs.ContainsKey(buffKey)) {
							allActiveBuffs[buffKey] = new List<Buff>();
						}
						foreach (Buff buff in kvp2.Value) {
							allActiveBuffs[buffKey].Add(buff);
							totalActiveBuffs++;
						}
					}
				}
			}
		}
		return allActiveBuffs;
	}

	/// <summary>
	/// Percentage buffs scale the original value, not the running total, so they add rather than
	/// compound. For example, value 100 with a 0.1 Percentage buff and a flat 5 gives 100 + 10 + 5
	/// = 115. The full map merge is recomputed on every call.
	/// </summary>
	public float BuffHarvestValue(string target, float value)
    {
        string key = "Harvest";
        float newValue = value;

        Dictionary<string, List<Buff>> activeBuffs = GetAllActiveBuffs(GameState.CombatPlayerMap);
		if (activeBuffs.ContainsKey(key))
        {
			foreach (Buff buff in activeBuffs[key])
            {
				if (buff.TargetAttribute == target) {
					if (buff.ValueType == "Percentage") {
						newValue += buff.Amount * value;
					} else {
						newValue += buff.Amount;
					}
				}
            }
        }

        return newValue;
    }

	/// <summary>
	/// Takes the counter named by a CounterRequirement in the template's "Place" set, ignoring
	/// "StatuesPlaced", and the last such requirement wins. It then matches buff fixtures on
	/// GameState.Map whose "OnPlace" triggers increment that counter. The loop never stops early,
	/// so it returns the last match in enumeration order, or null if none is found.
	/// </summary>
	public EntityPersistentData FindConflictedBuilding(EntityPersistentData newBuilding)
    {
        UnityEngine.GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(newBuilding.EntityTemplateId, false);
        FixtureComponent fixtureComponent = template.GetComponent<FixtureComponent>();
        RequirementSet reourceRequirements = fixtureComponent.FixtureRequirements.GetRequirementSetByName("Place");
        // If no requirement qualifies, this stays null and only triggers whose ActionKey is null
        // can match.
        string counterKey = null;
        for (int i = 0; i < reourceRequirements.Requirements.Length; i++)
        {
            Requirement requirement = reourceRequirements.Requirements[i];
            if (requirement.Type == "CounterRequirement" && requirement.CounterName != "StatuesPlaced") {
                counterKey = requirement.CounterName;
            }
        }

        GameLog.warn("Looking for counter :: " + counterKey);

        EntityPersistentData targetEntity = null;
        foreach (KeyValuePair<string, EntityPersistentData> kvp in GameState.Map.Fixtures)
        {
            UnityEngine.GameObject templateGO = ServiceLocator.EntityTemplates.getEntityTemplateByName(kvp.Value.EntityTemplateId, false);
            
            GlobalBuffComponent globalBuff = templateGO.GetComponent<GlobalBuffComponent>();
            if (globalBuff != null)
            {
                TriggerComponent trigger = templateGO.GetComponent<TriggerComponent>();
                if (trigger != null) {
                    TriggerData[] triggers = trigger.GetTriggersByKey("OnPlace");
                    foreach (TriggerData aTrigger in triggers)
                    {
                        if (aTrigger.ActionType == "IncrementCounter" && aTrigger.ActionKey == counterKey)
                        {
                            targetEntity = kvp.Value;
                            GameLog.warn("FOUND!");
                        }
                    }
                }
            }
        }
        return targetEntity;
    }


	/// <summary>
	/// Same additive rule as BuffHarvestValue, applied to the "Bonus" group and only to
	/// "PvPResourceBonus" buffs. For example, 200 with a 0.25 Percentage buff gives 250.
	/// </summary>
	public float BuffPvpRewardValue(string target, float value)
    {
        string key = "Bonus";
        float newValue = value;

        Dictionary<string, List<Buff>> activeBuffs = GetAllActiveBuffs(GameState.CombatPlayerMap);
        if (activeBuffs.ContainsKey(key))
        {
            foreach (Buff buff in activeBuffs[key])
            {
                if (buff.TargetAttribute == target && buff.BuffType == "PvPResourceBonus") {
                    if (buff.ValueType == "Percentage") {
                        newValue += buff.Amount * value;
                    } else {
                        newValue += buff.Amount;
                    }
                }
            }
        }

        return newValue;
    }

    /// <summary>
    /// Sums every "PvPEnergyBonus" amount and caps the total at 1, so 0.6 and 0.7 give 1.3, which
    /// is returned as 1. There is no lower bound, and a missing group gives 0.
    /// </summary>
    public float GetStartingEnergyModifier(CombatEntryComponent entry) {
        string key = "Bonus";
		float currentMod = 0;

		if (entry.GlobalBuffs != null && entry.GlobalBuffs.ContainsKey(key)) {
			foreach (Buff buff in entry.GlobalBuffs[key]) {
                if (buff.BuffType == "PvPEnergyBonus") {
                    currentMod += buff.Amount;
				}
			}
	    }

        if (currentMod > 1f) currentMod = 1f;

        return currentMod;
    }

    /// <summary>
    /// Adds every "PvPEnergyRateBonus" amount with no cap, so no buffs gives 1 and one 0.25 buff
    /// gives 1.25.
    /// </summary>
    public float GetAbilityEnergyModifier(CombatEntryComponent entry) {
        string key = "Bonus";
		float currentMod = 1f; // Start at 1 here

		if (entry.GlobalBuffs != null && entry.GlobalBuffs.ContainsKey(key)) {
			foreach (Buff buff in entry.GlobalBuffs[key]) {
                if (buff.BuffType == "PvPEnergyRateBonus") {
                    currentMod += buff.Amount;
				}
			}
	    }

        return currentMod;
    }

	/// <summary>
	/// Uses the "Attacker" group for an offensive-team entry and "Defender" otherwise, then applies
	/// BuffHarvestValue's percentage-or-flat addition to buffs aimed at target.
	/// </summary>
	public float BuffEntryAttribute(CombatEntryComponent entry, string target, float value)
    {
        string key = "Attacker";
        if (!entry.Team.IsOffense) key = "Defender";
        float newValue = value;

		if (entry.GlobalBuffs != null && entry.GlobalBuffs.ContainsKey(key)) {
			foreach (Buff buff in entry.GlobalBuffs[key])
            {
                if (buff.TargetAttribute == target) {
                    if (buff.ValueType == "Percentage") {
                        newValue += buff.Amount * value;
                    } else {
                        newValue += buff.Amount;
                    }
                }
            }
        }

        return newValue;
    }

	/// <summary>
	/// Returns the first description, or an empty string when there is none. Which buff comes first
	/// depends on dictionary enumeration order.
	/// </summary>
	public string DescribeActiveBuff(EntityPersistentData building) {
		string description = string.Empty;
		List<string> buffs = DescribeActiveBuffs(building);
		if (buffs.Count > 0) {
			description = buffs[0];
		}

		return description;
	}
}
