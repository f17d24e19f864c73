/// <summary>
/// Sets up the shop for building. Setup ignores the default category it is passed and always opens
/// "Buildings", then turns on the sound low-pass and slides in. InitUI hides chat and the HUD
/// submenu and stretches each container to the active width, and PlayCloseAnim undoes all of that.
/// OpenShelf always forces a refresh, so every tab visit rebuilds. Running out of resources opens
/// the HUD's "Gems" shop.
/// </summary>
public class BuildPopup : BaseShopPopup
{
	public override void Setup(TownHUD HUD, string spotlightId = "", string defaultShopCategoryId = "", object[] shopParams = null)
	{
		base.Setup(HUD, spotlightId, "Buildings");
		ServiceLocator.SoundManager.LowPass = true;
		ServiceLocator.SoundManager.SlideIn();
	}

	protected override void InitUI()
	{
		if (ServiceLocator.Chat != null)
		{
			ServiceLocator.Chat.HideView();
		}
		if (ServiceLocator.UIManager.TownHUD != null)
		{
			ServiceLocator.UIManager.TownHUD.HideSubmenu();
		}
		base.InitUI();
		int num = CategoryIds.Length;
		for (int i = 0; i < num; i++)
		{
			UIPanel uIPanel = Containers[i];
			uIPanel.SetRect(ServiceLocator.UIManager.ActiveWidth / 2, 50f, ServiceLocator.UIManager.ActiveWidth, 1200f);
		}
		if (ShopTitle != null)
		{
			ShopTitle.text = JB.Loc("shop_build_title");
		}
	}

	public override void PlayCloseAnim()
	{
		base.PlayCloseAnim();
		ServiceLocator.SoundManager.LowPass = false;
		if (ServiceLocator.Chat != null)
		{
			ServiceLocator.Chat.ShowView();
		}
		if (ServiceLocator.UIManager.TownHUD != null)
		{
			ServiceLocator.UIManager.TownHUD.ShowSubmenu();
		}
		ServiceLocator.SoundManager.SlideOut();
	}

	protected override void OpenShelf(string categoryId, bool refreshContent = false)
	{
		base.OpenShelf(categoryId, refreshContent: true);
	}

	public override void OnOutOfResource()
	{
		HUD.OnOpenShop("Gems");
	}
}
