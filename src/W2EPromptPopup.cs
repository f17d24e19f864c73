/*
 * Prompt offering a reward for watching a video ad. Setup fills the localized texts and the grant
 * amount, records a stat and signals readiness. OnWatchClicked shows a waiting screen and plays
 * the video, and HandleVideoResults closes the waiting screen and then this popup.
 */
using UnityEngine;

public class W2EPromptPopup : PopupBehavior
{
	public UILabel TitleLabel;
	public UILabel IntroLabel;
	public UILabel EarnLabel;
	public UILabel EarnAmountLabel;
	public UILabel ButtonLabel;

	public void Setup()
	{
		TitleLabel.text = JB.Loc("w2e_title_label");
		IntroLabel.text = JB.Loc("w2e_intro_label");
		EarnLabel.text = JB.Loc("w2e_earn_label");
		ButtonLabel.text = JB.Loc("w2e_button_label");

        ServiceLocator.Stats.Count("w2e", "prompt");
		EarnAmountLabel.text = ServiceLocator.VideoAds.WatchToEarnGrant.ToString("N0");

		ServiceLocator.UIManager.OnPopupReady(this);
	}

	public void OnWatchClicked()
    {
        WaitingScreen.OpenScreen(JB.Loc("loading"));
		ServiceLocator.VideoAds.PlayVideo(HandleVideoResults);
	}

	public void HandleVideoResults(bool successful)
	{
		// The result flag is not read; the popup closes only after the waiting screen has finished
		// closing.
		WaitingScreen.CloseScreen(()=>{
            Close();
		});
	}
}
