/*
 * A context-menu button that binds a click handler to a named method on a target and shows an
 * overlay when inactive. InitRush applies the same setup with rush sprites.
 */
using UnityEngine;

public class ContextMenuButton : MonoBehaviour
{
	public UILabel Text;
	public GameObject AlphaOverlay;
	public GameObject Notification;
	public GameObject Darker;
	public int Sort;

	/// <summary>
	/// Handlers are added, not replaced, so calling this twice attaches two. When inactive, only
	/// the overlay is shown; the handler is still attached.
	/// </summary>
	public void Init(MonoBehaviour target, string callback, string locedString, bool active = true)
	{
		if(Text != null)
		{
			Text.text = locedString;
		}

		EventDelegate del = new EventDelegate();
		del.target = target;
		del.methodName = callback;
		
		gameObject.GetComponent<UIButton>().onClick.Add(del);

		if(!active)
		{
			AlphaOverlay.SetActive(true);
		}
	}

	public void InitRush(MonoBehaviour target, string callback, string locedString, bool active = true)
	{
		if (Text != null)
		{
			Text.text = locedString;
		}

		EventDelegate del = new EventDelegate();
		del.target = target;
		del.methodName = callback;

		gameObject.GetComponent<UIButton>().onClick.Add(del);

		gameObject.GetComponent<UIButton>().normalSprite = "hud_buildmenu_rush@button";
		gameObject.GetComponent<UIButton>().pressedSprite = "hud_buildmenu_rush@button.pressed";

		if (!active)
		{
			AlphaOverlay.SetActive(true);
		}

		// Rush buttons always start with the darker layer hidden.
		Darker.SetActive(false);
	}

	public void ShowOverlay(bool showOverlay)
	{
		AlphaOverlay.SetActive(showOverlay);
	}

	public void ShowNotification(bool showNotification)
	{
		Notification.SetActive(showNotification);
	}

	public void ShowDarker(bool showDarker)
	{
		Darker.SetActive(showDarker);
	}
}
