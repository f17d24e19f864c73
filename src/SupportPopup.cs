/// <summary>
/// Support popup with a forums banner and two actions, opening the forums link and starting a
/// support email, each counted in stats.
/// </summary>
public class SupportPopup : PopupBehavior
{
	public UnityEngine.GameObject BannerRootGO;

	public void Setup()
	{
		// The banner loads asynchronously; OnPopupReady is called right away without waiting for
		// it, and a null result adds nothing.
		ServiceLocator.ResourceCache.Create("icon:ImgForums@sprite", this.BannerRootGO, delegate(UnityEngine.GameObject icon)
		{
			if (icon != null)
			{
				this.BannerRootGO.AddChild(icon);
				icon.transform.localPosition = UnityEngine.Vector3.zero;
				icon.transform.localScale = UnityEngine.Vector3.one;
				icon.GetComponent<UIWidget>().depth = 10;
			}
		}, false);
		ServiceLocator.UIManager.OnPopupReady(this);
	}

	public void OnForumsClicked()
	{
		ServiceLocator.Stats.Count("support", "forums");
		string text = GameConstants.FORUM_URL;
		UnityEngine.Application.OpenURL(text);
		// In the editor the URL is also shown as text in a one-button popup.
		if (GameConstants.isEditor)
		{
			OneButtonPopup oneButtonPopup = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultNoXPopup", true, false);
			oneButtonPopup.Setup("External Link", text, "OK", null, null, false);
		}
	}

	public void OnEmailClicked()
	{
		ServiceLocator.Stats.Count("support", "email");
		GameState.Player.SendSupportEmail();
	}
}
