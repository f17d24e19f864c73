/*
 * Adds a hospital button to a building's context menu and opens that building's hospital popup
 * when the button is pressed. GetContextMenuButtons returns null rather than an empty list while
 * the building is upgrading. OpenHospital, named in the button's Init, closes the menu first and
 * checks the upgrade state again before opening.
 */
using UnityEngine;
using System.Collections.Generic;

public class HospitalInteraction : BaseInteraction {
	public override List<ContextMenuButton> GetContextMenuButtons() {
		if(Controller.IsUpgrading()){
			return null;
		}
		
		List<ContextMenuButton> buttons = new List<ContextMenuButton>();
		
		GameObject btn = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuButton");
		btn.GetComponent<ContextMenuButton>().Init(this, "OpenHospital", JB.Loc("context_menu_hospital"), true);
		
		GameObject icon = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuIconHospital");
		btn.AddChild(icon);
		icon.transform.localPosition = new Vector3(0, 0, 0);
		icon.transform.localScale = Vector3.one;
		icon.GetComponent<UIWidget>().depth = 2;
		buttons.Add(btn.GetComponent<ContextMenuButton>());
		
		return buttons;
	}

	public void OpenHospital(){
		Controller.CloseContextMenu();
		
		if(!Controller.IsUpgrading()){
			HospitalPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<HospitalPopup>("HospitalPopup");
			popup.Init(Controller.EntityId);
		}
	}

}
