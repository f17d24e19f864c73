/*
 * Holds a scratch card's template id, scratch count, start time, rolled rewards and the indices
 * already scratched, all read from required server keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScratchCard 
{
	public string ScratchCardETID;
	public int Scratches;
	public int StartTime;
	public InboxItem[] RolledRewards;
	public int[] ScratchedIndices;
	
	public ScratchCard()
	{
		// The 15-slot array is only a placeholder; loadFromServerData replaces it with an array
		// sized to the server's list.
		this.RolledRewards = new InboxItem[15];
	}
	
	public void loadFromServerData(Dictionary<string, object> data)
	{
		this.ScratchCardETID = data["ScratchCardETID"].ToString();
		this.Scratches = System.Convert.ToInt32(data["Scratches"]);
		this.StartTime = System.Convert.ToInt32(data["StartTime"]);

		List<object> rolled = data["RolledRewards"] as List<object>;
		// Null rewards are kept as null slots, so every reward stays at the same index it had in
		// the server list.
		this.RolledRewards = new InboxItem[rolled.Count];
		for(int i = 0; i < rolled.Count; i++)
		{
			if(rolled[i] == null)
			{
				this.RolledRewards[i] = null;
			}
			else
			{
				this.RolledRewards[i] = InboxItem.LoadFromServerData(rolled[i] as Dictionary<string,object>);
			}
		}

		// Each scratched index is converted to int, so numeric values of any boxed type are
		// accepted.
		List<object> scratched = data["ScratchedIndices"] as List<object>;
		this.ScratchedIndices = new int[scratched.Count];
		for(int i = 0; i < scratched.Count; i++)
		{
			this.ScratchedIndices[i] = System.Convert.ToInt32(scratched[i]);
		}
	}
}
