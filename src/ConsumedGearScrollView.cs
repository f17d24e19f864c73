using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scroll list of gear used up in battle, one row per item id, with the newest item first.
/// </summary>
public class ConsumedGearScrollView : UIScrollView
{
	public UIGrid Grid;
	
	private Dictionary<string, ConsumedGearScrollViewItem> items;
	private List<string> itemsAddedOrder;
	
	ConsumedGearScrollViewItem.ItemClicked OnItemClicked;
	
	public void Init(ConsumedGearScrollViewItem.ItemClicked OnItemClicked_)
	{
		items = new Dictionary<string, ConsumedGearScrollViewItem>();
		itemsAddedOrder = new List<string>();
		OnItemClicked = OnItemClicked_;
		// The grid sorts rows with itemsAddedOrder, not with names or quantities.
		Grid.onCustomSort = ConsumedGearScrollViewItemSort;
	}
	
	public void AddItem(string itemEtID, double itemQuantity)
	{
		if(items.ContainsKey(itemEtID) == false)
		{
			// The id goes into the order list at once, but into items only when the coroutine
			// runs; a repeat add before then starts a second coroutine, and the duplicate key
			// makes items.Add throw.
			itemsAddedOrder.Add(itemEtID);
			this.StartCoroutine(CreateAndAddScrollViewItem(itemEtID));
		}
		else
		{
			// The count is replaced, not added to.
			items[itemEtID].UpdateQuantityLabel(itemQuantity);
		}
	}
	
	public void RemoveAllItems()
	{
		// Copies the keys because RemoveItem changes the dictionary while it is being walked.
		List<string> itemAddedOrderCopy = new List<string>(items.Keys);
		
		foreach(string itemEtID in itemAddedOrderCopy)
		{
			RemoveItem(itemEtID);
		}
	}
	
	public void RemoveItem(string itemEtID)
	{
		if(items.ContainsKey(itemEtID) && itemsAddedOrder.Contains(itemEtID))
		{
			ResetPosition();
			
			ConsumedGearScrollViewItem item = items[itemEtID];
			items.Remove(itemEtID);
			itemsAddedOrder.Remove(itemEtID);
			NGUITools.Destroy(item.gameObject);
			
			Grid.Reposition();
			ResetPosition();
		}
	}
	
	private IEnumerator CreateAndAddScrollViewItem(string itemEtID)
	{
		ResetPosition();
		
		// Hack to force NGUI to recalculate the layout of the scroll view, which is only recalculated per frame. The scroll view is
		// deactivated while the child is added and reactivated before waiting for the end of the frame.
		gameObject.SetActive(false);
		
		GameObject go = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ConsumedGearScrollViewItem");
		ConsumedGearScrollViewItem item = go.GetComponent<ConsumedGearScrollViewItem>();
		
		// New rows always start with a quantity of 1, whatever AddItem was passed.
		item.Init(itemEtID, 1, OnItemClicked);
		
		go.AddComponent<UIDragScrollView>();
		go.GetComponent<UIDragScrollView>().scrollView = this as UIScrollView;
		
		Grid.AddChild(go.transform);
		
		// Making sure the widget's local scale is not affected by the parent or grid.
		go.transform.localScale = Vector3.one;
		
		items.Add(itemEtID, item);
		
		// Hack to force the repositioning to wait for the grid's layout to be calculated.
		gameObject.SetActive(true);
		yield return new WaitForEndOfFrame();
		
		Grid.Reposition();
		ResetPosition();
	}
	
	public int ConsumedGearScrollViewItemSort(Transform element1, Transform element2)
	{
		ConsumedGearScrollViewItem element1ScrollViewItem = element1.GetComponent<ConsumedGearScrollViewItem>();
		ConsumedGearScrollViewItem element2ScrollViewItem = element2.GetComponent<ConsumedGearScrollViewItem>();
		
		// A later index sorts first, so the most recently added item is at the top; an id not in
		// the list gets -1 and sorts last.
		int element1SortOrder = itemsAddedOrder.IndexOf(element1ScrollViewItem.ItemEtID);
		int element2SortOrder = itemsAddedOrder.IndexOf(element2ScrollViewItem.ItemEtID);
		
		//"Return 0 if equal, -1 to put element1 before element2, or 1 for the opposite."
		if(element1SortOrder == element2SortOrder)
		{
			return 0;
		}
		else if(element1SortOrder > element2SortOrder)
		{
			return -1;
		}
		else
		{
			return 1;
		}
	}
}
