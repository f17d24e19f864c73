/*
 * Shows enchantment inventory in a scroll grid that builds real item views only for cells that are
 * currently visible. SetupGrid adds one fixed-size placeholder widget, with a visibility callback,
 * for each entry that has both quantity and dust. When a placeholder's visibility changes, the
 * update waits until the end of the frame. Then either a pooled item view is checked out into the
 * placeholder or the view is returned to the pool. items maps template ids to the views now shown,
 * and DataSource maps them to their data, so RefreshItem can update a visible quantity label.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class InventoryScrollView : UIScrollView
{
    public UIGrid Grid;

    /// <summary>
    /// NonSerialized keeps these runtime maps out of Unity serialization.
    /// </summary>
    [System.NonSerialized]
    public Dictionary<string, EnchantGearScrollViewItem> items;
    
    [System.NonSerialized]
    public Dictionary<string, InventoryViewItem> DataSource;
    
    [System.NonSerialized]
    public List<InventoryViewItem> Data; 
                                                                                        
    private MultiObjectPool AssetPool;
    private List<UIWidget> FlaggedForVisibilityUpdate;
    
    public void Init(EnchantGearScrollViewItem.ItemClicked OnItemClicked, List<InventoryViewItem> data)
    {
        // OnDestroy deletes the pool by this same name.
        AssetPool = ServiceLocator.MultiObjectPoolManager.createPool("InventoryScrollView");
        AssetPool.AutoCreatePools = false;
        AssetPool.TagObjectsOnInit = true;
        AssetPool.AddPool("EnchantGearScrollViewItem", 12, 20);
        
        FlaggedForVisibilityUpdate = new List<UIWidget>();
        items = new Dictionary<string, EnchantGearScrollViewItem>();
        DataSource = new Dictionary<string, InventoryViewItem>();
        Data = data;
        
        foreach (InventoryViewItem ivi in data)
        {
            // If a template id appears twice, DataSource keeps the last entry.
            DataSource[ivi.EntityTemplateId] = ivi;
        }
        
        StartCoroutine(SetupGrid(OnItemClicked));
    }

    void OnDestroy()
    {
        ServiceLocator.MultiObjectPoolManager.deletePool("InventoryScrollView");
    }
    
	public void RefreshItem(string itemEtID)
	{ 
		// Only visible items have a view to update; a hidden item picks up its data when it is
		// next checked out.
		if (items.ContainsKey(itemEtID))
		{
			items[itemEtID].UpdateQuantityLabel(DataSource[itemEtID].Quantity);
		}
	}

    private IEnumerator SetupGrid(EnchantGearScrollViewItem.ItemClicked OnItemClicked)
    { 
        ResetPosition();
		// The parent is deactivated while placeholders are added and reactivated afterwards; the
		// grid is then laid out after the frame ends.
		transform.parent.gameObject.SetActive(false);
        
        foreach(InventoryViewItem data in Data)
        {
			EnchantmentInventoryViewItem e = data as EnchantmentInventoryViewItem;
			
			// Only enchantment entries with a positive quantity and positive dust get a
			// placeholder; all others are skipped.
			if (data.Quantity > 0 && e != null && e.DustQuantity > 0)
			{
				// Each placeholder is a 130x163 widget pivoted at its top left, which gives the
				// grid its cell size before any item view exists.
				GameObject maskWidget = new GameObject();
				UIWidget w = maskWidget.AddComponent<UIWidget>();
				w.SetWidth(130);
				w.SetHeight(163);
				w.pivot = UIWidget.Pivot.TopLeft;
				w.onVisibilityChange = CreateDelegateForItem(w, e, OnItemClicked);
				Grid.AddChild(maskWidget.transform);
				maskWidget.transform.setLocalScale(1f);
			}
        }
		
		transform.parent.gameObject.SetActive(true);
        
        yield return new WaitForEndOfFrame();
        
        Grid.Reposition();
        ResetPosition();
    }
	
	private UIWidget.OnVisibilityChanged CreateDelegateForItem(
        UIWidget w, EnchantmentInventoryViewItem viewItem, EnchantGearScrollViewItem.ItemClicked OnItemClicked)
	{
		return delegate ()
		{
			// The flag list stops a widget from queuing a second update while one is still
			// pending.
			if (!FlaggedForVisibilityUpdate.Contains(w))
			{
				FlaggedForVisibilityUpdate.Add(w);
				StartCoroutine(UpdateVisibility(w, viewItem, OnItemClicked));
			}
		};
	}

	private IEnumerator UpdateVisibility(
        UIWidget w, EnchantmentInventoryViewItem viewItem, EnchantGearScrollViewItem.ItemClicked OnItemClicked)
	{
		yield return new WaitForEndOfFrame();
		
		FlaggedForVisibilityUpdate.Remove(w);
		
		// A childCount of zero means no view is attached yet. A visible cell without a child gets
		// a pooled item, and a hidden cell with a child gives its item back.
		if (w.isVisible && w.gameObject.transform.childCount == 0)
		{
			GameObject itemObj = AssetPool.Checkout("EnchantGearScrollViewItem");
			w.gameObject.AddChild(itemObj);
            itemObj.transform.localScale = Vector3.one;
            itemObj.transform.localPosition = Vector3.zero;
            
            // A pooled object may already carry the drag handler from earlier use, so the handler
            // is added only once.
            if (!itemObj.HasComponent<UIDragScrollView>())
			{
				itemObj.AddComponent<UIDragScrollView>();
				itemObj.GetComponent<UIDragScrollView>().scrollView = this;
			}
            
            EnchantGearScrollViewItem item = itemObj.GetComponent<EnchantGearScrollViewItem>();

            item.Init(viewItem, OnItemClicked);
            items[viewItem.EntityTemplateId] = item;
		}
		else if (!w.isVisible && w.gameObject.transform.childCount > 0)
		{
			// The map entry is removed before the view returns to the pool, so RefreshItem does
			// not touch a recycled view.
			items.Remove(viewItem.EntityTemplateId);
			
			GameObject itemObj = w.transform.GetChild(0).gameObject;
			
			// The button's scale effect is reset before pooling, so the next checkout starts from
			// its normal state.
			itemObj.GetComponent<UIButtonScale>().Reset();
			itemObj.ReturnToPool();
		}
	}
}
