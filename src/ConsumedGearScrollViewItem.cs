/*
 * Shows one consumed item as an icon and an "x" quantity label, and passes clicks to the callback
 * given to Init. Init must run before OnClick, because OnClick calls the stored delegate directly.
 * The icon loads asynchronously through the resource cache and is placed under ItemIconRoot when
 * it arrives.
 */
using UnityEngine;

public class ConsumedGearScrollViewItem : MonoBehaviour
{
	public GameObject ItemIconRoot;
	public UILabel ItemQuantityLabel;
	
	public string ItemEtID;
	
	public delegate void ItemClicked(ConsumedGearScrollViewItem item);
	private ItemClicked delegateCallback;
	
	public void Init(string itemEtID_, double itemQuantity_, ItemClicked delegateCallback_)
	{
		ItemEtID = itemEtID_;
		
		LoadItemIcon(ServiceLocator.EntityTemplates.getEntityTemplateByName(ItemEtID));
		
		UpdateQuantityLabel(itemQuantity_);
		_itemQuantity = itemQuantity_;
		delegateCallback = delegateCallback_;
	}
	
	private double _itemQuantity;
	public double ItemQuantity
	{
		get { return _itemQuantity; }
	}
	
	public void UpdateQuantityLabel(double quantity)
	{
		_itemQuantity = quantity;
		// N0 rounds to a whole number with group separators, so in an en-US culture 1234.6 shows
		// as "x1,235".
		ItemQuantityLabel.text = "x" + _itemQuantity.ToString("N0");
	}
	
	public void OnClick()
	{
		delegateCallback(this);
	}

	private void LoadItemIcon(GameObject itemEtGO)
	{
		// Get the icon path for the item.
		AssetComponent assetComponent = itemEtGO.GetComponent<AssetComponent>();

		if(assetComponent != null)
		{
			// Load the icon for the item.
			ServiceLocator.ResourceCache.Create(assetComponent.FramedIcon, ItemIconRoot, delegate(GameObject itemIconObject)
			{
				if(itemIconObject != null)
				{
					// Add the icon to the item icon root node.
					ItemIconRoot.AddChild(itemIconObject);
					
					// Align the item icon to the item icon root.
					itemIconObject.GetComponent<UIWidget>().pivot = ItemIconRoot.GetComponent<UIWidget>().pivot;
					
					itemIconObject.transform.localPosition = Vector3.zero;
					itemIconObject.transform.localScale = Vector3.one;
					
					// Clearing the root's own sprite name stops the root drawing a sprite, and
					// depth + 1 draws the icon above the root widget.
					ItemIconRoot.GetComponent<UISprite>().spriteName = string.Empty;
					itemIconObject.GetComponent<UIWidget>().depth = ItemIconRoot.GetComponent<UIWidget>().depth + 1;
				}
			});
		}
	}
}
