/*
 * Keeps a list of inbox items ordered oldest first by SentOn. The list is filled from raw server
 * dictionaries, or grown one item or a batch at a time, and is thinned by message id against a
 * prune list. Init must run before any other member, since CurrentItems is null until then and
 * every method reads it. ClearPrunedItems and AddInboxItems ask the town HUD to resync when they
 * change the list. RequiresBlockingClaim reads an entity template's components to decide whether
 * claiming an item needs the UI blocked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InboxManager
{
	public void Init()
	{
		CurrentItems = new List<InboxItem>();
	}

	public int ItemCount
	{
		get { return CurrentItems.Count; }
	}

	public List<InboxItem> CurrentItems;

	public void LoadInitialInboxItems(List<object> rawMessages)
	{
		foreach( object obj in rawMessages )
		{
			// Each raw entry is cast with "as", so an entry that is not a string-keyed dictionary
			// reaches LoadFromServerData as null.
			CurrentItems.Add( InboxItem.LoadFromServerData( obj as Dictionary<string, object>) );
		}

		// List.Sort is not stable, so items with equal SentOn may change relative order on every
		// sort.
		CurrentItems.Sort((InboxItem x, InboxItem y) => x.SentOn.CompareTo(y.SentOn));
	}

	public void ClearPrunedItems(List<string> pruned)
	{
		if(pruned.Count > 0)
		{
			int removedCount = 0;
			// Survivors are copied into a new list, which is swapped in afterwards, instead of
			// removing from CurrentItems while it is being enumerated.
			List<InboxItem> updatedItems = new List<InboxItem>();
			foreach(InboxItem ii in CurrentItems)
			{
				if(pruned.Contains(ii.MessageId))
				{
					++removedCount;
				}
				else
				{
					updatedItems.Add(ii);
				}
			}

			// The HUD resyncs only when something was removed; for example, pruning ["a"] when no
			// item has id "a" leaves both the list and the HUD untouched.
			if(removedCount > 0)
			{
				CurrentItems = updatedItems;

				TownHUD hud = ServiceLocator.UIManager.TownHUD;
				if (hud != null) {
					hud.SyncHUD (false);
				}
			}
		}
	}

	public void AddInboxItem(InboxItem item)
	{
		CurrentItems.Add( item );

		CurrentItems.Sort((InboxItem x, InboxItem y) => x.SentOn.CompareTo(y.SentOn));
	}

	public void AddInboxItems(List<InboxItem> items)
	{
		CurrentItems.AddRange (items);

		// An empty batch skips the HUD sync but is still followed by a sort.
		if (items.Count > 0) {
			TownHUD hud = ServiceLocator.UIManager.TownHUD;
			if (hud != null) {
				hud.SyncHUD (false);
			}
		}

		CurrentItems.Sort((InboxItem x, InboxItem y) => x.SentOn.CompareTo(y.SentOn));
	}

	public bool RequiresBlockingClaim(string entityTemplateId)
	{
		GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
		
		// Uses ShopComponent as an indicator of this being a crafting reward, which is basically the only
		// one that cares about whether the ui is blocked or not while it runs.
		TriggerComponent trigger = et.GetComponent<TriggerComponent>();
		ShopComponent shop = et.GetComponent<ShopComponent>();
		ShopItemConfigurationComponent conf = et.GetComponent<ShopItemConfigurationComponent>();
		
		// Returns true only when ShopComponent, TriggerComponent and
		// ShopItemConfigurationComponent are all present, OnSuccess triggers exist and are
		// non-empty, and an AnimationSequence is set.
		if(shop != null && trigger != null &&  conf != null && trigger.GetTriggersByKey("OnSuccess") != null && trigger.GetTriggersByKey("OnSuccess").Length > 0 && !string.IsNullOrEmpty( conf.AnimationSequence ))
		{
			return true;
		}
		
		return false;
	}
}
