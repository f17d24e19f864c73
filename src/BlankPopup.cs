/*
 * Popup with no content of its own; Setup only reports it ready.
 */
using UnityEngine;

public class BlankPopup : PopupBehavior {

	public void Setup() {
        ServiceLocator.UIManager.OnPopupReady(this);
	}
	
}
