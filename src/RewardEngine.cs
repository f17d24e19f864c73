/*
 * Turns grant descriptions into resource changes. CreateFromData builds a Grant from a loosely
 * typed dictionary, Grant.DoGrant hands itself to the rewards service, and RewardManager.DoGrant
 * routes it by GrantType to one of four static grant handlers. Grants of the premium resource are
 * counted for stats before routing, whatever their type.
 */
using UnityEngine;
using System.Collections.Generic;

public class RewardManager {
	public const string RESOURCE_GRANT = "ResourceGrant";
	public const string REFILL_RESOURCE_GRANT = "RefillResource";
	public const string SCALING_RESOURCE_GRANT = "ScalingResourceGrant";
	public const string GUILD_RESOURCE_GRANT = "GuildResourceGrant";

	public RewardManager()	{}
	
	/// <summary>
	/// A grant whose GrantType matches none of the four constants falls through the switch and
	/// changes nothing, but the premium stat above is still recorded for it.
	/// </summary>
	public void DoGrant(Grant grant, Dictionary<string, object> extraData = null) {
		if(grant.EntityTemplateId == "e_resource_premium") {
			ServiceLocator.Stats.Count("PremiumCurrencyGiven", grant.Value.ToString(), grant.Source, grant.SourceId);
		}

		switch(grant.GrantType) {
		case REFILL_RESOURCE_GRANT:
			RefillResourceGrant.Grant(grant);
			break;
		case RESOURCE_GRANT:
			ResourceGrant.Grant(grant);
			break;
		case SCALING_RESOURCE_GRANT:
			ScalingResourceGrant.Grant(grant);
			break;
		case GUILD_RESOURCE_GRANT:
			GuildResourceGrant.Grant(grant);
			break;
		}
	}

}

[System.Serializable]
public class Grant
{
	public string GrantType;
	public string EntityTemplateId;
	public string Source;
	public string SourceId;
	public double Value;
	public double RefillAmount;
	/// <summary>
	/// Defaults to -1 and keeps that value unless the data carries an UpTo key.
	/// </summary>
	public double UpTo = -1;
	public string ActorEntityId;
	public double BaseModifier;
	public double RandomModifier;
	/// <summary>
	/// When set, this holds exactly two entries: the minimum at index 0 and the maximum at index 1.
	/// It stays null when the data has no RandomRange.
	/// </summary>
	public List<float> RandomRange;
	public bool isCounter;
	public bool LevelScale;
	protected Dictionary<string, object> persistentData;

	public Grant() {
	}

	public void DoGrant(Dictionary<string, object> extraData = null) {
		ServiceLocator.Rewards.DoGrant(this, extraData);
	}

	public Dictionary<string, object> PersistentData {
		get { return persistentData; }
	}

	public static Grant CreateFromData(Dictionary<string, object> data) {
		Grant grant = new Grant();

		// GrantType is read from the outer dictionary before the code switches to Params. So it
		// must sit at the top level, while every other field may be nested under Params.
		if(data.ContainsKey("GrantType")) {
			grant.GrantType = data["GrantType"] as string;
		}

		if(data.ContainsKey("Params")) {
			data = data["Params"] as Dictionary<string, object>;
		}

		if(data.ContainsKey("EntityTemplate")) {
			grant.EntityTemplateId = data["EntityTemplate"] as string;
		}

		if(data.ContainsKey("UpTo")) {
			grant.UpTo = System.Convert.ToDouble(data["UpTo"]);
		}

		// This is read after EntityTemplate, so when both keys are present EntityTemplateId wins.
		if(data.ContainsKey("EntityTemplateId")) {
			grant.EntityTemplateId = data["EntityTemplateId"] as string;
		}

		if(data.ContainsKey("Value")) {
			grant.Value = System.Convert.ToDouble(data["Value"]);
		}

		if(data.ContainsKey("RefillAmount")) {
			grant.RefillAmount = System.Convert.ToDouble(data["RefillAmount"]);
		}

		if(data.ContainsKey("BaseModifier")) {
			grant.BaseModifier = System.Convert.ToDouble(data["BaseModifier"]);
		}

		if(data.ContainsKey("RandomModifier")) {
			grant.RandomModifier = System.Convert.ToDouble(data["RandomModifier"]);
		}

		if(data.ContainsKey("RandomRange")) {
			Dictionary<string, object> range = data["RandomRange"] as Dictionary<string, object>;
			grant.RandomRange = new List<float>();
			grant.RandomRange.Add((float)System.Convert.ToDouble(range["min"]));
			grant.RandomRange.Add((float)System.Convert.ToDouble(range["max"]));
		}

		if(data.ContainsKey("isCounter")) {
			grant.isCounter = System.Convert.ToBoolean(data["isCounter"]);
		}

		if(data.ContainsKey("ActorEntityId")) {
			grant.ActorEntityId = data["ActorEntityId"] as string;
		}

		if(data.ContainsKey("LevelScale")) {
			grant.LevelScale = System.Convert.ToBoolean(data["LevelScale"]);
		}
		
		if(data.ContainsKey("persistentData")) {
			grant.persistentData = DictionaryExtensions.GetSubtree(data, "persistentData");
		}
		
		return grant;
	}
}
