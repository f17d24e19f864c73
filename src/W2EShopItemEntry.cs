/*
 * Watch-to-earn shop tile. Init shows the video ad service's grant amount, and a purchase plays a
 * video ad behind a waiting screen, or opens a notice popup when none is available.
 */
using UnityEngine;

public class W2EShopItemEntry : MonoBehaviour, IShopItemEntry
{
	public UILabel TitleLabel;
	public UILabel EarnLabel;
	public UILabel ButtonLabel;
	
	protected IShopPopup Parent;

	public void Init(string entityId, IShopPopup caller)
	{
		Parent = caller;
		
		TitleLabel.text = JB.Loc("w2e_earn_title");		
		EarnLabel.text = JB.LocWithParams ("w2e_earn_label",
										   Hash.Create("amount",
											ServiceLocator.VideoAds.WatchToEarnGrant.ToString("N0")));
	}

	public void OnStartPurchase(bool skipConfirm=false)
	{
		if(ServiceLocator.VideoAds.IsVideoAvailable())
		{
			WaitingScreen.OpenScreen(JB.Loc ("loading"));
		
			ServiceLocator.VideoAds.PlayVideo(HandleVideoResults);
		}
		else
		{
			var popup = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultNoXPopup", true, false);
			popup.Setup("Not Available", "There are currently no video ads available.", "OK", null, null,false);
		}
	}
	
	/// <summary>
	/// The success flag is ignored; closing the waiting screen redraws the parent shop's current
	/// tab.
	/// </summary>
	public void HandleVideoResults(bool successful)
	{
		// for now just close the loading screen and return;
		WaitingScreen.CloseScreen(delegate() { 
			Parent.RedrawCurrentTab();
		});
	}
	
	/// <summary>
	/// Purchase results are not used; the video callback ends the flow.
	/// </summary>
	public void OnPurchaseResults(IPurchaseResult result)
	{
	}
}
