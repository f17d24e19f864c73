/*
 * Shows one row of the enchant inventory list: the item name, the material per item, the remaining
 * quantity and an icon from the item's template. Init stores the row data and the click callback,
 * and OnClick passes the row itself, whose ItemEtID the popup reads.
 */
using UnityEngine;

public class EnchantGearScrollViewItem : MonoBehaviour 
{
	public UILabel ItemNameLabel;
	public GameObject ItemIconRoot;
	public UILabel EnchantmentMaterialAmountLabel;
	public UILabel ItemQuantityLabel;

	public string ItemEtID;

	private EnchantmentInventoryViewItem inventoryItem;
    private ItemClicked delegateCallback;

	public void Init(EnchantmentInventoryViewItem inventoryItem_, ItemClicked delegateCallback_)
	{
		this.ItemEtID = inventoryItem_.EntityTemplateId;
		this.inventoryItem = inventoryItem_;
        this.delegateCallback = delegateCallback_;

		SetupItem();
	}

    public void OnClick()
    {
        this.delegateCallback(this);
    }

    public void UpdateQuantityLabel(double quantity)
    {
        this.ItemQuantityLabel.text = "x" + quantity.ToString("N0");
    }

	private void SetupItem()
	{
		GameObject itemEtGO = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.inventoryItem.EntityTemplateId);
		this.LoadItemIcon(itemEtGO);

		this.ItemNameLabel.text = this.inventoryItem.LocalizedText;
		this.EnchantmentMaterialAmountLabel.text = this.inventoryItem.DustQuantity.ToString("N0");
		this.UpdateQuantityLabel(this.inventoryItem.Quantity);
	}

	/// <summary>
	/// The callback keeps the icon only if the row still holds the id captured when the request was
	/// made; otherwise it destroys the icon, so a row reused for another item never shows a stale
	/// one. The placeholder sprite is blanked once the icon is attached.
	/// </summary>
	private void LoadItemIcon(GameObject itemEtGO)
	{
		this.ItemIconRoot.DestroyAllChildren();

		AssetComponent icon = itemEtGO.GetComponent<AssetComponent>();
		if (icon != null)
		{
			string itemId = this.ItemEtID;
			ServiceLocator.ResourceCache.Create(icon.FramedIcon, this.ItemIconRoot, delegate(GameObject itemIconObject)
			{
				if (itemIconObject != null)
				{
					if (itemId == this.ItemEtID)
					{
						ItemIconRoot.AddChild(itemIconObject);
						itemIconObject.transform.localPosition = Vector3.zero;
						itemIconObject.transform.localScale = Vector3.one;
						ItemIconRoot.GetComponent<UISprite>().spriteName = string.Empty;
						itemIconObject.GetComponent<UIWidget>().depth = ItemIconRoot.GetComponent<UIWidget>().depth + 1;
					}
					else
					{
						Destroy(itemIconObject);
					}
				}
			});
		}
	}

    public delegate void ItemClicked(EnchantGearScrollViewItem egsvItem);
}
