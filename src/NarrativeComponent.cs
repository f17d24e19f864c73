/*
 * Reads a list of narrative items, an optional NPC with offsets, and a RepeatShow flag from
 * component data.
 */
using UnityEngine;

using System.Collections.Generic;


public class NarrativeComponent:BaseComponent
{
    public NarrativeCollection Narrative;
	public string NpcName;
	/// <summary>
	/// Offsets stay 0 unless the "Npc" subtree supplies xOffset or yOffset.
	/// </summary>
	public double npcXOffset = 0d;
    public double npcYOffset = 0d;

    public bool RepeatShow
    {
        get;
        protected set;
    }

    public override void InitializeComponent(string entityName, Dictionary <string, object> componentData)
    {
        if (componentData == null)
        {
            GameLog.fatal("WTF " + entityName);
        }
        if (componentData.ContainsKey("NarrativeCollection"))
        {
            Narrative = new NarrativeCollection();
            if (componentData["NarrativeCollection"] != null)
            {
                foreach (object collectionTree in (componentData["NarrativeCollection"] as List<object>))
                {
                    NarrativeItem item = new NarrativeItem();
                    Dictionary<string, object> collectionData = collectionTree as Dictionary<string, object>;
                    item.Setup(collectionData["EntityName"].ToString(), collectionData);
                    Narrative.NarrativeItems.Add(item);
                }
            }
        }

		if (componentData.ContainsKey("Npc"))
		{
            Dictionary<string, object> npcSubtree = componentData. GetSubtree("Npc");
			this.NpcName = npcSubtree["EntityName"].ToString();
            this.npcXOffset = npcSubtree.ContainsKey("xOffset")? System.Convert.ToDouble(npcSubtree["xOffset"]) : 0d;
            this.npcYOffset = npcSubtree.ContainsKey("yOffset")? System.Convert.ToDouble(npcSubtree["yOffset"]) : 0d;
		}

        if (componentData.ContainsKey("RepeatShow")) {
            this.RepeatShow = System.Convert.ToBoolean(componentData["RepeatShow"]);
        }
    }
}
