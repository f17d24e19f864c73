/*
 * Holds named requirement sets built from parsed dictionary data and answers questions about them:
 * whether a named set passes, what it would cost, and what it needs. Initialize fills
 * RequirementsByName, and every other method finds a set by name through GetRequirementSetByName.
 * Check, CheckRequirementType, CheckPossible and Process can also try a fallback name, and they
 * throw when neither name is found. Process applies each requirement without checking it first.
 * The consume helpers sum per-counter costs by requirement Type string, and IsFreeRush and
 * IsSpeedRush build on them through the "Rush" set, which AssertRushRequirement adds when it is
 * absent.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class RequirementCollection {
	/// <summary>Gets or sets the requirements by name.</summary>
	/// <value>The requirements by name.</value>
	public List<RequirementSet> RequirementsByName = new List<RequirementSet>();

	/// <summary>Gets the requirement set by name.</summary>
	/// <returns>The requirement set by name.</returns>
	/// <param name="name">Name.</param>
	public RequirementSet GetRequirementSetByName(string name) {
		// The scan has no early exit, so if several sets share a name the last one in the list
		// wins. It returns null when nothing matches or the list is empty.
		RequirementSet requirementOut = null;
		for (int i = 0; i < this.RequirementsByName.Count; ++i) {
			if (this.RequirementsByName[i].RequirementName == name) {
				requirementOut = this.RequirementsByName[i];
			}
		}

		return requirementOut;
	}

	/// <summary>Determines if has requirements the specified name.</summary>
	/// <returns>The requirements.</returns>
	/// <param name="name">Name.</param>
	public bool HasRequirements(string name) {
		return (this.GetRequirementSetByName(name) != null);
	}

	/// <summary>Initialize the specified data.</summary>
	/// <param name="data">Data.</param>
	public void Initialize(Dictionary<string, object> data) {
		// Each key becomes one set name, and its value is expected to be a List<object> of
		// dictionaries, one per requirement. Sets are appended, so calling this twice adds
		// duplicates, and lookups then return the later copy.
		foreach (KeyValuePair<string,object> kvp in data) {
			RequirementSet newRequirementSet = new RequirementSet();
			newRequirementSet.RequirementName = kvp.Key;
			List<object> objectList = kvp.Value as List<object>;
			List<Requirement> requirements = new List<Requirement>();
			// A value that is not a list is logged as fatal but still produces a set with an empty
			// requirement array, for which HasNonEmptyRequirements reports false.
			if (objectList != null) {
				for (int i = 0; i < objectList.Count; i++) {
					// An entry that is not a dictionary reaches Requirement.Create as null.
					// Whatever it returns is stored as is, and Check skips null entries with a
					// warning.
					Requirement myNewReq = Requirement.Create(objectList[i] as Dictionary<string,object>);
					requirements.Add(myNewReq);
				}
			} else {
				GameLog.fatal("REQUIREMENTS WAS NULL " + kvp.Key);
			}
			newRequirementSet.Requirements = requirements.ToArray();
			this.RequirementsByName.Add(newRequirementSet);
		}
	}

	/// <summary>Check the specified name.</summary>
	/// <param name="name">Name.</param>
	public RequirementCheckResult Check(string name) {
		return this.Check(name, null, null);
	}
	
	public RequirementCheckResult Check(string name, string fallback) {
		return this.Check(name, fallback, null);
	}
	
	public RequirementCheckResult Check(string name, string fallback, Dictionary<string, object> ExtraData) {
	
		RequirementSet setToUse = null;
		// The primary name wins whenever it exists. The fallback is used only when the primary is
		// absent and a fallback was given; e.g. Check("Upgrade_3", "Upgrade") uses the Upgrade set
		// only if no Upgrade_3 set exists.
		if (this.HasRequirements(name)) {
			setToUse = this.GetRequirementSetByName(name);
		} else if (fallback != null && this.HasRequirements(fallback)) {
			setToUse = this.GetRequirementSetByName(fallback);
		}
		
		if (setToUse == null) {
			if (fallback != null) {
				throw new Exception("Couldn't find a requirement set by name " + name + " or " + fallback);
			} else {
				throw new Exception("Couldn't find a requirement set by name " + name);
			}
		}
		
		var returnValue = new RequirementCheckResult();	
		returnValue.Success = true;
		// Every non-null requirement is checked and failures are collected into
		// FailedRequirements, which is created on first use. Any requirement with a non-empty
		// OrPairId is also recorded as conditional, whether it passed or not.
		for (int i = 0; i < setToUse.Requirements.Length; ++i) {
			if (setToUse.Requirements[i] == null) {
				GameLog.warn("ReqFail: " + i);
				continue;
			}
			if (!setToUse.Requirements[i].Check(ExtraData)) {
				returnValue.Success = false;
				if (returnValue.FailedRequirements == null) {
					returnValue.FailedRequirements = new List<Requirement>();
				}
				returnValue.FailedRequirements.Add(setToUse.Requirements[i]);
			}
			if (setToUse.Requirements[i].OrPairId != string.Empty && setToUse.Requirements[i].OrPairId != null) {
				returnValue.ConditionalRequirements.Add(setToUse.Requirements[i]);
			}
		}

		// This second pass applies OR groups: a failed requirement is removed if a conditional
		// requirement with the same OrPairId passes. Example: A and B share pair id "p", A fails
		// and B passes, so A is removed; if A was the only failure, Success becomes true again.
		// The index steps back after RemoveAt so the following entry is not skipped.
		for (int rf = 0; rf < returnValue.FailedRequirements.Count; ++rf) {
			if (returnValue.FailedRequirements[rf].OrPairId != string.Empty && returnValue.FailedRequirements[rf].OrPairId != null) {
				for (int rc = 0; rc < returnValue.ConditionalRequirements.Count; ++rc) {
					// Partners are checked again here, so their Check runs a second time with the
					// same ExtraData.
					if (returnValue.ConditionalRequirements[rc].OrPairId == returnValue.FailedRequirements[rf].OrPairId && returnValue.ConditionalRequirements[rc].Check(ExtraData)) {
						returnValue.FailedRequirements.RemoveAt(rf);
						if (returnValue.FailedRequirements.Count == 0) {
							returnValue.Success = true;
						}
						--rf;
						break;
					}
				}
			}
		}
		
		return returnValue;
	}

	public RequirementCheckResult CheckRequirementType(string name, string type) {
		return this.CheckRequirementType(name, type, null, null);
	}

	public RequirementCheckResult CheckRequirementType(string name, string type, string fallback) {
		return this.CheckRequirementType(name, type, fallback, null);
	}

	/// <summary>
	/// Checks only requirements of the given type. For CounterRequirement, ExtraData's
	/// "CounterName" picks the counter (a missing key throws); with no ExtraData every counter is
	/// checked. OrPairId groups are not applied here.
	/// </summary>
	public RequirementCheckResult CheckRequirementType(string name, string type, string fallback, Dictionary<string, object> ExtraData) {
		RequirementSet setToUse = null;
		if (this.HasRequirements(name)) {
			setToUse = this.GetRequirementSetByName(name);
		} else if (fallback != null && this.HasRequirements(fallback)) {
			setToUse = this.GetRequirementSetByName(fallback);
		}
		
		if (setToUse == null) {
			if (fallback != null) {
				throw new Exception("Couldn't find a requirement set by name " + name + " or " + fallback);
			} else {
				throw new Exception("Couldn't find a requirement set by name " + name);
			}
		}
		
		var returnValue = new RequirementCheckResult();	
		returnValue.Success = true;
		// Unlike Check, null entries are not skipped here. The CounterName filter runs before the
		// Type filter, so a CounterRequirement query with ExtraData reads ExtraData["CounterName"]
		// for every requirement in the set.
		for (int i = 0; i < setToUse.Requirements.Length; ++i) {
			if (type == "CounterRequirement" && ExtraData != null) {
				if (setToUse.Requirements[i].CounterName != ExtraData["CounterName"].ToString()) {
					continue;
				}
			}
			if (setToUse.Requirements[i].Type != type) {
				continue;
			}
			// Success starts true, so a set with no requirement of the given type passes.
			if (!setToUse.Requirements[i].Check(ExtraData)) {
				returnValue.Success = false;
				if (returnValue.FailedRequirements == null) {
					returnValue.FailedRequirements = new List<Requirement>();
				}
				returnValue.FailedRequirements.Add(setToUse.Requirements[i]);
			}
		}
		
		return returnValue;
	}

	public string GetLocalizedMessage(string name) {
		return this.GetLocalizedMessage(name, null);
	}
	
	public string GetLocalizedMessage(string name, Dictionary<string, object> ExtraData) {
		RequirementSet setToUse = null;
		// Only the primary name is tried, and a missing set yields an empty string rather than an
		// exception.
		if (this.HasRequirements(name)) {
			setToUse = this.GetRequirementSetByName(name);
		}
		
		if (setToUse == null) {
			return string.Empty;
		}
		
		var returnValue = new RequirementCheckResult();	
		returnValue.Success = true;
		for (int i = 0; i < setToUse.Requirements.Length; ++i) {
			if (!setToUse.Requirements[i].Check(ExtraData)) {
				returnValue.Success = false;
				if (returnValue.FailedRequirements == null) {
					returnValue.FailedRequirements = new List<Requirement>();
				}
				returnValue.FailedRequirements.Add(setToUse.Requirements[i]);
			}
		}
		
		// The message comes from the first failing requirement in set order and is formatted with
		// the same ExtraData.
		return returnValue.FailedRequirements[0].GetLocalizedString(ExtraData);
	}

	/// <summary>Process the specified name.</summary>
	/// <param name="name">Name.</param>
	public void Process(string name) {
		this.Process(name, null, null);
	}

	public void Process(string name, string fallback) {
		this.Process(name, fallback, null);
	}

	/// <summary>
	/// Prices the "Rush" set for timeRemaining and treats the rush as free only when that cost has
	/// a premium-currency entry of zero or less. A set with no such entry is never free, and a
	/// missing Rush set throws from GetConsumeAmounts.
	/// </summary>
	public bool IsFreeRush(int timeRemaining) 
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["timeRemaining"] = timeRemaining;
		Dictionary<string, int> amounts = this.GetConsumeAmounts("Rush", data);
		
		if ( amounts.ContainsKey("e_resource_premium") ) {
			int gems = amounts["e_resource_premium"];
			if ( gems <= 0 ) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A rush counts as a speed rush when its premium cost is at most SpeedRushAmount or is more
	/// than the player's current premium balance. E.g. with a threshold of 5, a cost of 3 returns
	/// true, and so does a cost of 50 against a balance of 20.
	/// </summary>
	public bool IsSpeedRush(int timeRemaining) 
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["timeRemaining"] = timeRemaining;
		Dictionary<string, int> amounts = this.GetConsumeAmounts("Rush", data);
		
		if ( amounts.ContainsKey("e_resource_premium") ) {
			int gems = amounts["e_resource_premium"];
			if ( gems <= MasterTuningComponent.Instance.SpeedRushAmount || gems > GameState.Player.GetResourceValue("e_resource_premium")) {
				return true;
			}
		}
		return false;
	}

	public void Process(string name, string fallback, Dictionary<string, object> ExtraData) {
		RequirementSet setToUse = null;
		if (this.HasRequirements(name)) {
			setToUse = this.GetRequirementSetByName(name);
		} else if (fallback != null && this.HasRequirements(fallback)) {
			setToUse = this.GetRequirementSetByName(fallback);
		}
		
		if (setToUse == null) {
			if (fallback != null) {
				throw new Exception("Couldn't find a requirement set by name " + name + " or " + fallback);
			} else {
				throw new Exception("Couldn't find a requirement set by name " + name);
			}
		}

		// Each requirement's Process runs in set order with no Check beforehand. If one throws,
		// the ones before it stay applied.
		for (int i = 0; i < setToUse.Requirements.Length; ++i) {
			setToUse.Requirements[i].Process(ExtraData);
		}
	}

	/// <summary>
	/// Sums the cost per CounterName for the three consume types, so several requirements on one
	/// counter add up. Only the primary name is tried.
	/// </summary>
	public Dictionary<string, int> GetConsumeAmounts(string name, Dictionary<string, object> ExtraData = null) {
		var returnValue = new Dictionary<string, int>();
	
		RequirementSet setToUse = null;
		if (this.HasRequirements(name)) {
			setToUse = this.GetRequirementSetByName(name);
		}
		
		if (setToUse == null) {
			throw new Exception("Couldn't find a requirement set by name " + name);
		}

		for (int i = 0; i < setToUse.Requirements.Length; ++i) {
			if (setToUse.Requirements[i].Type == "ConsumeResourceRequirement") {
				if (!returnValue.ContainsKey(setToUse.Requirements[i].CounterName)) {
					returnValue[setToUse.Requirements[i].CounterName] = 0;
				}
				returnValue[setToUse.Requirements[i].CounterName] += (int)setToUse.Requirements[i].Value;
			}
			if (setToUse.Requirements[i].Type == "ScalingConsumeResourceRequirement") {
				if (!returnValue.ContainsKey(setToUse.Requirements[i].CounterName)) {
					returnValue[setToUse.Requirements[i].CounterName] = 0;
				}
				// The scaling cost is Value + ValueGrowth * Level, capped at 100000 before it is
				// truncated to int; e.g. Value 100, growth 50 and Level 3 give 250. The cast
				// unboxes, so ExtraData must hold "Level" as a boxed int.
				returnValue[setToUse.Requirements[i].CounterName] += (int)Math.Min(100000d, setToUse.Requirements[i].Value + setToUse.Requirements[i].ValueGrowth * (int)ExtraData["Level"]);
			}
			// A tabled cost is priced only for the premium counter, using
			// ExtraData["timeRemaining"]. Any other counter still gets an entry, adding 0.
			// ExtraData must be non-null here even when preventFree is absent.
			if (setToUse.Requirements[i].Type == "TabledConsumeResourceRequirement") {
				double gemCost = 0;
				bool preventFree = false;
				if (ExtraData.ContainsKey("preventFree")) {
					preventFree = Convert.ToBoolean(ExtraData["preventFree"]);
				}
				if (setToUse.Requirements[i].CounterName == "e_resource_premium") {
					gemCost = ServiceLocator.PremiumCurrencyManager.GetGemCostForResource(setToUse.Requirements[i].StringValue, (int)ExtraData["timeRemaining"], false, preventFree);
				}

				if (!returnValue.ContainsKey(setToUse.Requirements[i].CounterName)) {
					returnValue[setToUse.Requirements[i].CounterName] = 0;
				}
				returnValue[setToUse.Requirements[i].CounterName] += (int)gemCost;
			}
		}

		return returnValue;
	}

	/// <summary>
	/// Sums Requirement.Delta(ExtraData) per counter for the three consume types. The per-type
	/// Delta methods shown return required minus held, so a positive value is a shortfall.
	/// </summary>
	public Dictionary<string, int> GetConsumeDeltas(string name, Dictionary<string, object> ExtraData = null) {
		var returnValue = new Dictionary<string, int>();
	
		RequirementSet setToUse = null;
		if (this.HasRequirements(name)) {
			setToUse = this.GetRequirementSetByName(name);
		}
		
		if (setToUse == null) {
			throw new Exception("Couldn't find a requirement set by name " + name);
		}

		for (int i = 0; i < setToUse.Requirements.Length; ++i) {
			switch (setToUse.Requirements[i].Type) {
				case "ConsumeResourceRequirement":
				case "ScalingConsumeResourceRequirement":
				case "TabledConsumeResourceRequirement":
					if (!returnValue.ContainsKey(setToUse.Requirements[i].CounterName)) {
						returnValue[setToUse.Requirements[i].CounterName] = 0;
					}
					returnValue[setToUse.Requirements[i].CounterName] += (int)setToUse.Requirements[i].Delta(ExtraData);
					break;
			}
		}

		return returnValue;
	}

	public int GetRequiredGuildhallLevel(string name, Dictionary<string, object> ExtraData = null) {
		RequirementSet setToUse = null;
		if (this.HasRequirements(name)) {
			setToUse = this.GetRequirementSetByName(name);
		}
		
		if (setToUse == null) {
			throw new Exception("Couldn't find a requirement set by name " + name);
		}

		// Returns the Value of the first CounterRequirement on the GuildhallLevel counter, or 0
		// when the set has none.
		for (int i = 0; i < setToUse.Requirements.Length; ++i) {
			switch (setToUse.Requirements[i].Type) {
				case "CounterRequirement":
					if (setToUse.Requirements[i].CounterName == "GuildhallLevel") {
						return Convert.ToInt32(setToUse.Requirements[i].Value);
					}
					break;
			}
		}
		return 0;
	}

	public int GetBuildingOwnedCapacity(string name, Dictionary<string, object> ExtraData = null) {
		// Starting at int.MaxValue means no limit when the set has no BuildingsOwnedRequirement.
		int retVal = Int32.MaxValue;
		RequirementSet setToUse = null;
		if (this.HasRequirements(name)) {
			setToUse = this.GetRequirementSetByName(name);
		}
		
		if (setToUse == null) {
			throw new Exception("Couldn't find a requirement set by name " + name);
		}

		for (int i = 0; i < setToUse.Requirements.Length; ++i) {
			switch (setToUse.Requirements[i].Type) {
				case "BuildingsOwnedRequirement":
					// A StringValue names a player counter, and the result is the smaller of that
					// counter and the running value; a plain Value overwrites the running value
					// instead. Order therefore matters: counter 4 then Value 10 gives 10, but
					// Value 10 then counter 4 gives 4.
					if (!string.IsNullOrEmpty(setToUse.Requirements[i].StringValue)) {
						retVal = Convert.ToInt32(Math.Min((double)retVal, GameState.Player.GetCounterValue(setToUse.Requirements[i].StringValue)));
					} else {
						retVal = (int)setToUse.Requirements[i].Value;
					}
					break;
			}
		}

		return retVal;
	}

	/// <summary>Check the specified name.</summary>
	/// <param name="name">Name.</param>
	public RequirementCheckResult CheckPossible(string name) {
		return this.CheckPossible(name, null, null);
	}
	
	public RequirementCheckResult CheckPossible(string name, string fallback) {
		return this.CheckPossible(name, fallback, null);
	}
	
	public RequirementCheckResult CheckPossible(string name, string fallback, Dictionary<string, object> ExtraData) {
	
		RequirementSet setToUse = null;
		if (this.HasRequirements(name)) {
			setToUse = this.GetRequirementSetByName(name);
		} else if (fallback != null && this.HasRequirements(fallback)) {
			setToUse = this.GetRequirementSetByName(fallback);
		}
		
		if (setToUse == null) {
			if (fallback != null) {
				throw new Exception("Couldn't find a requirement set by name " + name + " or " + fallback);
			} else {
				throw new Exception("Couldn't find a requirement set by name " + name);
			}
		}
		
		var returnValue = new RequirementCheckResult();	
		returnValue.Success = true;
		// Works like Check but calls each requirement's CheckPossible, does not skip null entries
		// and applies no OR groups.
		for (int i = 0; i < setToUse.Requirements.Length; ++i) {
			if (!setToUse.Requirements[i].CheckPossible(ExtraData)) {
				returnValue.Success = false;
				if (returnValue.FailedRequirements == null) {
					returnValue.FailedRequirements = new List<Requirement>();
				}
				returnValue.FailedRequirements.Add(setToUse.Requirements[i]);
			}
		}
		
		return returnValue;
	}

	public int GetRequiredLevel(string name, Dictionary<string, object> ExtraData = null) {
		RequirementSet setToUse = null;
		if (this.HasRequirements(name)) {
			setToUse = this.GetRequirementSetByName(name);
		}
		
		if (setToUse == null) {
			// A missing set gives 0. If several GuildLevelRequirement entries exist, the last
			// one's Value is returned.
			return 0;
		}

		int requiredLevel = 0;
		for (int i = 0; i < setToUse.Requirements.Length; ++i) {
			if (setToUse.Requirements[i].Type == "GuildLevelRequirement") {
				requiredLevel = (int)setToUse.Requirements[i].Value;
			}
		}

		return requiredLevel;
	}

	public List<Requirement> GetResourcesRequired(string name, Dictionary<string, object> ExtraData = null) {
		RequirementSet setToUse = null;
		if (this.HasRequirements(name)) {
			setToUse = this.GetRequirementSetByName(name);
		}
		
		if (setToUse == null) {
			// Only plain ConsumeResourceRequirement entries are returned; scaling and tabled costs
			// are left out, and a missing set gives an empty list.
			return new List<Requirement>();
		}

		List<Requirement> resourcesRequired = new List<Requirement>();
		for (int i = 0; i < setToUse.Requirements.Length; ++i) {
			if (setToUse.Requirements[i].Type == "ConsumeResourceRequirement") {
				resourcesRequired.Add(setToUse.Requirements[i]);
			}
		}
		return resourcesRequired;
	}

	public bool HasNonEmptyRequirements(string name) {
		// Looks the set up directly, so a missing set returns false instead of throwing.
		RequirementSet setToUse = this.GetRequirementSetByName(name);
		if (setToUse == null) {
			return false;
		}
		
		return (setToUse.Requirements.Length > 0);
	}

	public void AssertRushRequirement() {
		// Adds a default "Rush" set only when none exists, so a loaded set takes precedence. Its
		// single tabled requirement prices premium currency by time, which IsFreeRush and
		// IsSpeedRush rely on because GetConsumeAmounts throws on a missing set.
		if (this.HasRequirements("Rush")) {
			return;
		}
		var requirementSet = new RequirementSet();
		requirementSet.RequirementName = "Rush";
		requirementSet.Requirements = new Requirement[1];
		var req = new Requirement();
		req.Type = "TabledConsumeResourceRequirement";
		req.CounterName = "e_resource_premium";
		req.StringValue = "e_resource_time_seconds";
		req.CheckType = ">=";
		requirementSet.Requirements[0] = req;
		this.RequirementsByName.Add(requirementSet);
	}
}
