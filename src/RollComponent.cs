/*
 * Turns the roll tables in template data into one flat list of possible rewards.
 * InitializeComponent walks each table under "RollTables", passes its "Contents" list to
 * GetRollRewards and appends the results, and GetRewardNames returns each reward's Key.
 */
using UnityEngine;
using System.Collections.Generic;

public class RollComponent : BaseComponent
{

    /// <summary>
    /// Stays null when the data has no "RollTables" key.
    /// </summary>
    public List<RollReward> PotentalRewards;

    /// <summary>
    /// Key is null for rewards defined only by a Table.
    /// </summary>
    public List<string> GetRewardNames()
    {
        List<string> names = new List<string>();
        foreach (RollReward reward in PotentalRewards)
        {
            names.Add(reward.Key);
        }
        return names;
    }

    /// <summary>
    /// Non-dictionary tables and tables whose "Contents" is not a list are skipped. Each dictionary
    /// table must have a "Contents" key, since the dictionary indexer requires it.
    /// </summary>
    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        base.InitializeComponent(entityName, componentData);
        
        if (componentData.ContainsKey("RollTables"))
        {
            PotentalRewards = new List<RollReward>();
            
            var rewardTables = componentData["RollTables"] as List<object>;
            if (rewardTables != null)
            {
                for (int i = 0; i < rewardTables.Count; i++)
                {
                    if (rewardTables[i] is Dictionary<string, object>)
                    {
                        var itemData = rewardTables[i] as Dictionary<string, object>;

                        var rewardContents = itemData["Contents"] as List<object>;
                        if (rewardContents != null)
                        {
                            PotentalRewards.AddRange(GetRollRewards(rewardContents));
                        }
                    }
                }
            }

        }
    }

    /// <summary>
    /// Keeps only dictionary entries with "Type" plus "Key" or "Table"; others are skipped.
    /// Quantity, Evolve and Promote default to 1. OfferCost is set only from "Params"."OfferCost".
    /// Example: an entry with only Type and Key yields Quantity 1, Evolve 1, Promote 1 and a null
    /// OfferCost.
    /// </summary>
    public List<RollReward> GetRollRewards(List<object> lootTable)
    {
        List<RollReward> rewards = new List<RollReward>();
        for (int i = 0; i < lootTable.Count; i++)
        {
            var currData = lootTable[i] as Dictionary<string, object>;
            if (currData != null)
            {
                if (currData.ContainsKey("Type")
                    && (currData.ContainsKey("Key") || currData.ContainsKey("Table")))
                {
                    RollReward entry = new RollReward();
                    entry.Type = currData["Type"].ToString();
                    if (currData.ContainsKey("Key"))
                    {
                        entry.Key = currData["Key"].ToString();
                    }
                    if (currData.ContainsKey("Table"))
                    {
                        entry.Table = currData["Table"].ToString();
                    }
                    if (currData.ContainsKey("Quantity"))
                    {
                        // Convert.ToInt32 accepts boxed numbers or numeric strings and rounds
                        // fractional values.
                        entry.Quantity = System.Convert.ToInt32(currData["Quantity"]);
                    }
                    else
                    {
                        entry.Quantity = 1;
                    }
                    if (currData.ContainsKey("Evolve"))
                    {
                        entry.Evolve = System.Convert.ToInt32(currData["Evolve"]);
                    }
                    else
                    {
                        entry.Evolve = 1;
                    }
                    if (currData.ContainsKey("Promote"))
                    {
                        entry.Promote = System.Convert.ToInt32(currData["Promote"]);
                    }
                    else
                    {
                        entry.Promote = 1;
                    }
                    entry.OfferCost = null;

                    if (currData.ContainsKey("Params"))
                    {
                        var rewardParams = currData["Params"] as Dictionary<string, object>;
                        if(rewardParams != null) {
                            if(rewardParams.ContainsKey("OfferCost")) {
                                entry.OfferCost = Requirement.Create(rewardParams["OfferCost"] as Dictionary<string, object>);
                            }
                        }
                    }

                    rewards.Add(entry);
                }
            }
        }
        return rewards;
    }
}

[System.Serializable]
public class RollReward
{
    public string Type;
    public string Key;
    public string Table;
    public int Quantity;
    public int Evolve;
    public int Promote;
    public Requirement OfferCost;
}
