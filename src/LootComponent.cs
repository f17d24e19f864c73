/*
 * Builds one flat list of template ids from the Rolls data. String entries in a roll's Contents
 * are added as they are, while dictionary entries add their Params.EntityTemplateId. Rolls stays
 * null until a dictionary roll is met.
 */
using UnityEngine;
using System.Collections.Generic;

/* 
 *    LootComponent
 *    
 *    Defines the contents of a container-type entity, which grants loot rewards when 
 *    opened.
 *    
 *    Rolls:      Each random item to be granted by the container.
 */
        
public class LootComponent : BaseComponent
{

    /// <summary>
    /// Rolls collects the contents of every dictionary roll entry.
    /// </summary>
    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        base.InitializeComponent(entityName, componentData);

        if (componentData.ContainsKey("Rolls"))
        {
            List<object> rollList = (componentData["Rolls"]) as List<object>;
            if (rollList != null)
            {
                for(int i = 0; i < rollList.Count; i++)
                {
                    if(rollList[i] is Dictionary<string, object>)
                    {
                        Dictionary<string, object> roll = (rollList[i])as Dictionary<string, object>;
                        List<object> contents = (roll["Contents"]) as List<object>;
                        if (roll != null)
                        {
                            Rolls = Rolls ?? new List<string>();
                            for(int j = 0; j < contents.Count; ++j)
                            {
                                if(contents[j] is string)
                                {
                                    Rolls.Add(contents[j] as  string);
                                }
                                else
                                {
                                    Dictionary<string,object> item = contents[j] as Dictionary<string,object>;
                                    if(item != null && item.ContainsKey("Params"))
                                    {
                                        Dictionary<string,object> itemParams = item["Params"] as Dictionary<string,object>;
                                        if(itemParams != null && itemParams.ContainsKey("EntityTemplateId"))
                                        {
                                            Rolls.Add(itemParams["EntityTemplateId"] as string);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    #region Properties

    public string Icon;
    public string IconOver;
    public double IconXOffset;
    public double IconYOffset;
    /// <summary>
    /// Entries are appended in order and may repeat across rolls.
    /// </summary>
    public List<string> Rolls;
    public string Open;
    

    #endregion

    // Constants
    public const string DEFER_OPEN = "Defer";
    public const string INSTANT_OPEN = "Immediate";
}
