/*
 * Builds a serializable loot-preview entry from a server dictionary, copying each known key when
 * present and leaving defaults otherwise.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class PreviewData 
{
	public string LootTable;
	public int Quantity;
	public int Hidden; 
	public string Rarity;
	public string Card;
	public string DropRate;
	public bool Guaranteed;

	public static PreviewData Create(Dictionary<string, object> data)
	{
		PreviewData obj = new PreviewData();
		
		// A null dictionary yields an object with every field at its default instead of throwing.
		if(data != null)
		{
			if(data.ContainsKey("LootTable")) obj.LootTable = data["LootTable"] as string;
			if(data.ContainsKey("Quantity")) obj.Quantity = System.Convert.ToInt32(data["Quantity"]);
			if(data.ContainsKey("Hidden")) obj.Hidden = System.Convert.ToInt32(data["Hidden"]);
			if(data.ContainsKey("Rarity")) obj.Rarity = data["Rarity"] as string;
			if(data.ContainsKey("Card")) obj.Card = data["Card"] as string;
			if(data.ContainsKey("DropRate")) obj.DropRate = data["DropRate"] as string;
			// Guaranteed is sent as a number, so any value above zero counts as true: 1 gives
			// true, while 0 or -1 give false.
			if(data.ContainsKey("Guaranteed")) obj.Guaranteed = System.Convert.ToInt32(data["Guaranteed"]) > 0;
		}

		return obj;
	}
}
