/*
 * Supplies the context menu for a building that carries a global buff. A single button that opens
 * the statue popup appears only for editable, non-event buffs; otherwise the list is empty. The
 * popup is queued rather than opened immediately, and it is set up from this fixture's stored
 * data.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class GlobalBuffBuildingInteraction : BaseInteraction
{
	public override List<ContextMenuButton> GetContextMenuButtons()
	{
		List<ContextMenuButton> cmbuttons = new List<ContextMenuButton>();

		GameObject componentTemplateObject = ServiceLocator.EntityTemplates.getEntityTemplateByName(Controller.EntityTemplateId, false);
		var globalBuffComponent = componentTemplateObject.GetComponent<GlobalBuffComponent>();

		// Read-only views and event buffs get no button, so an empty list is returned.
		if (!Controller.isReadOnly && !globalBuffComponent.IsEventBuff) {
			GameObject menuButton = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuButton");
			menuButton.GetComponent<ContextMenuButton>().Init(this, "ShowBuffDialog", "Cauldron", true);

			GameObject statueIcon = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuIconDebris");
			menuButton.AddChild(statueIcon);
			statueIcon.transform.localPosition = new Vector3(0, 0, 0);
			statueIcon.transform.localScale = Vector3.one;
			statueIcon.GetComponent<UIWidget>().depth = 2;
			cmbuttons.Add(menuButton.GetComponent<ContextMenuButton>());
		}
		return cmbuttons;
	}
	
	public String DeriveBuildingName(String entityTemplateId)
	{
		return GlobalBuffComponent.DeriveBuildingName(entityTemplateId);
	}
	
	public void ShowBuffDialog()
	{
		// Rechecked here because the method is public and can be reached without the menu.
		if (Controller.isReadOnly) return;

		// QueuePopup waits behind any popups already showing, unlike OpenPopupImmediate used
		// elsewhere.
		StatueCreatedPopup popup = ServiceLocator.UIManager.QueuePopup<StatueCreatedPopup>("StatueCreatedPopup", true, true);
		popup.SetupOnExistingStatue(Controller, Controller.FixtureData);
	}
}
