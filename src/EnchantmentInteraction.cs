/**
 * @class			EnchantmentInteraction
 * 
 * @description		This handles interactions related to a Enchantment for displaying upgrade/add upgrade line items
 */
using UnityEngine;
using System.Collections.Generic;

public class EnchantmentInteraction : BaseInteraction
{
	public EnchantmentInteraction()
	{
		
	}

	public override List<ContextMenuButton> GetContextMenuButtons()
	{
		List<ContextMenuButton> list = new List<ContextMenuButton>();
		
		GameObject obj = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuButton");
		// The button label is the literal Enchantment rather than a localized key.
		obj.GetComponent<ContextMenuButton>().Init(this, "ShowPopup", "Enchantment", true);
		GameObject iconObj = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuIconEnchantment");
		obj.AddChild( iconObj );
		iconObj.transform.localPosition = new Vector3(0f, 0f, 0f);
		iconObj.transform.localScale = Vector3.one;
		iconObj.GetComponent<UIWidget>().depth = 2;
		
		list.Add(obj.GetComponent<ContextMenuButton>());
		
		return list;
	}
	
	public void ShowPopup()
	{
		EnchantmentPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<EnchantmentPopup>("EnchantmentPopup", true, true);
		// Init is called only after the popup has opened.
		popup.Init ();
	}
	
	public override void UpdateInteraction()
	{
		// nothing to do
	}
	
	/// <summary>
	/// Empty, so SetVisualState changes nothing for this fixture.
	/// </summary>
	protected override void HandleVisualState (string newState)
	{
	}

	protected void setCollectState()
	{
		this.SetActionText ("ContextMenuIconEnchantment", "Default");
		ChicletGuitarPick chic = this.ChicGuitarPick.GetComponent<ChicletGuitarPick>();
		// Turns off the grid so the grid does not lay out the pick positioned at y -25 below.
		this.ContextMenuRoot.GetComponent<UIGrid>().enabled = false;
		this.ChicGuitarPick.transform.localPosition = new Vector3(0f, -25f, 0f);
		chic.SetAsSmallPick(chic.DarkBackgroundColor);
		chic.PlusIcon.SetActive( false );
		chic.IconRoot.transform.localScale = new Vector3(0.8f, 0.8f, 1.0f);
	}

	public override bool IsEmptyState(string state) {
		// Empty whenever the fixture is selected, or when the state is Default.
		return (Controller.IsFixtureSelected() || state == "Default");
	}
}
