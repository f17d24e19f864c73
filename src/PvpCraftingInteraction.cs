/*
 * Drives a PvP crafting building from the fixture's PvpCrafting data. UpdateInteraction chooses
 * Default while upgrading, Active while any production is queued, Collect when the building
 * reports full, and Default otherwise. In Active, the progress bar runs from the first
 * production's start time for the item's ProcessTime, and that item's icon is loaded onto the
 * guitar pick. IsDirty compares the icon's name with the current item to force a refresh. Upgrades
 * shift every production's start time so that crafting progress pauses.
 */
using System.Collections.Generic;
using UnityEngine;

public class PvpCraftingInteraction : BaseInteraction
{
	protected PvpCraftingData craftingData;
	
	protected GameObject gearIcon;
	
	public override void Init(InteractionController controller)
	{
		base.Init(controller);
		
		craftingData = GameState.Map.Fixtures[Controller.EntityId].PvpCrafting;
	}
	
	public override List<ContextMenuButton> GetContextMenuButtons()
	{
		// Returns null rather than an empty list while upgrading, so callers must handle null.
		if (Controller.IsUpgrading())
		{
			return null;
		}
		
		List<ContextMenuButton> buttons = new List<ContextMenuButton>();
		// Create icon root
		GameObject ConBtns = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuButton") as GameObject;
		GameObject building = ServiceLocator.EntityTemplates.getEntityTemplateByName(Controller.EntityTemplateId);
	
		
		// Create events
		ConBtns.GetComponent<ContextMenuButton>().Init(this, "ShowPopup", "Build");
		
		// Create the icon to display on this menu
		GameObject icon = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuIconWarCollege") as GameObject;
		ConBtns.AddChild(icon);
		icon.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
		icon.transform.localScale = Vector3.one;
		icon.GetComponent<UIWidget>().depth = 2;
		
		buttons.Add(ConBtns.GetComponent<ContextMenuButton>());
		
		return buttons;
	}
	
	public override void UpdateInteraction()
	{
		// Upgrading takes priority over crafting and fullness.
		if (Controller.IsUpgrading())
		{
			SetVisualState("Default");
		}
		else if (isCrafting())
		{
			SetVisualState("Active");
		}
		else if(isFull())
		{
			SetVisualState("Collect");
		}
		else
		{
			SetVisualState("Default");
		}
	}
	
	protected override void HandleVisualState(string newState)
	{
		switch(newState)
		{
			case "Active":
				setActiveState();
				break;
			case "Collect":
				setCollectState();
				break;
			case "Default":
				setDefaultState();
				break;
		}
	}
	
	protected void setActiveState()
	{
		CraftingProgressData currentProduction = GetCurrentProduction();
		GameObject itemTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(currentProduction.ItemName);
		// Progress runs from the first production's start time for the item's
		// ShopComponent.ProcessTime.
		SetProgressBar(currentProduction.CraftStartTime, itemTemplate.GetComponent<ShopComponent>().ProcessTime, false);
		showGearIcon();
	}
	
	protected void setCollectState()
	{
		SetActionText("ContextMenuIconWarCollege", "Full");
		ChicletGuitarPick pick = ChicGuitarPick.GetComponent<ChicletGuitarPick>();
		pick.EnableFullTextGO();
		destroyGearIcon();
	}

	protected void setDefaultState()
	{
		SetActionText("ContextMenuIconWarCollege", "Default");
		ChicletGuitarPick pick = ChicGuitarPick.GetComponent<ChicletGuitarPick>();
		pick.DisableFullTextGO();
		pick.SetAsSmallPick(pick.DarkBackgroundColor);
		pick.EnableIcon(false);
		destroyGearIcon();
	}
	
	public bool isCrafting()
	{
		// Any queued production counts, even one whose time has passed.
		return (craftingData.CurrentProductions.Count > 0);
	}

	public bool isFull()
	{
		// Fullness is only asked of the component when nothing is queued, so crafting never shows
		// as Collect.
		if (craftingData.CurrentProductions.Count == 0)
		{
			GameObject building = ServiceLocator.EntityTemplates.getEntityTemplateByName(Controller.EntityTemplateId);
			PvpCraftingComponent pvpCraftingComponent = building.GetComponent<PvpCraftingComponent>();
			return pvpCraftingComponent.GetIsFull(craftingData);
		}
		return false;
	}
	
	protected void showGearIcon()
	{
		// Any earlier icon is removed before the new one loads.
		destroyGearIcon();

		// The item name is captured for the load callback and stored as the icon's name, which
		// IsDirty compares later.
		string lastItemName = GetCurrentProduction().ItemName;
		
		GameObject itemTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(lastItemName);

        ServiceLocator.ResourceCache.Create(itemTemplate.GetComponent<AssetComponent>().Icon, gameObject, delegate(GameObject go)
        {
            // The icon loads asynchronously. If the state has left Active by the time it arrives,
            // the loaded object is destroyed. The existing icon is destroyed again because
            // overlapping loads can each finish.
            if(Controller.VisualState == "Active")
            {
                destroyGearIcon();
                gearIcon = go;
                gearIcon.name = lastItemName;

                ChicGuitarPick.AddChild(gearIcon);
                // Placed at a fixed offset on the pick and shown at one third scale.
                gearIcon.transform.localPosition = new Vector3(-57, -32, 0);
                gearIcon.transform.localScale = Vector3.one / 3;
            }
            else
            {
                Object.Destroy(go);
            }
        }, false);
	}
	
	protected void destroyGearIcon()
	{
		if(gearIcon != null)
		{
			Object.Destroy(gearIcon);
			gearIcon = null;
		}
	}
	
	public void StartUpgrade(double upgradeTime)
	{
		for(int i = 0; i < craftingData.CurrentProductions.Count; i++)
		{
			// Start times move forward by the upgrade duration, so time spent upgrading does not
			// count toward crafting. Example: start 100 and upgradeTime 60 give 160.
			craftingData.CurrentProductions[i].CraftStartTime += upgradeTime;
		}
	}
	
	public void RushUpgrade(double timeRemaining)
	{
		for(int i = 0; i < craftingData.CurrentProductions.Count; i++)
		{
			// Undoes the remaining part of the shift when an upgrade is rushed. Example: 160 with
			// 20 seconds left becomes 140.
			craftingData.CurrentProductions[i].CraftStartTime -= timeRemaining;
		}
	}

	public void ShowPopup()
	{
		WarCollegePopup popup = ServiceLocator.UIManager.OpenPopupImmediate<WarCollegePopup>("WarCollegePopupNew", true, false);
		popup.Setup(Controller);
	}

	public override void ClearGuitarPick()
	{
		base.ClearGuitarPick();
		destroyGearIcon();
	}
	
	public override bool IsEmptyState(string state)
	{
		// Empty only when the fixture is selected and the state is not Active.
		return (state != "Active") && (Controller.IsFixtureSelected());
	}
	
	public override bool IsDirty(string newState)
	{
		CraftingProgressData currentProduction = GetCurrentProduction();
		// True whenever no gear icon exists, which is always so outside Active because those
		// states destroy it. Otherwise true when the icon's name differs from the current item.
		return base.IsDirty(newState) || gearIcon == null || 
			(currentProduction != null && gearIcon.name != currentProduction.ItemName);
	}
	
	public CraftingProgressData GetCurrentProduction()
	{
		if(craftingData != null && craftingData.CurrentProductions != null && craftingData.CurrentProductions.Count > 0)
		{
			// The first queued production is treated as the current one.
			return craftingData.CurrentProductions[0];
		}
		
		return null;
	}
}
