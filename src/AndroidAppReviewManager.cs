/*
 * Android review manager whose PromptAppReview returns false on Kindle and on every other device
 * alike, so callers are told no prompt was shown.
 */
using UnityEngine;

public class AndroidAppReviewManager : IAppReviewManager {

	public AndroidAppReviewManager() {
	}


	public bool PromptAppReview() {
		if (GameConstants.IS_KINDLE) {
			return false;
		}
		return false;
	}

	private void PromptReviewCancelled() {
		GameLog.info("User cancelled review");

	}

	private void DoPlatformPrompt() {
		EtceteraAndroid.askForReviewNow(
			JB.Loc("app_review_main_title"),
			JB.Loc("app_review_main_body"),
			false);
	}
}
