/*
 * iOS review manager whose PromptAppReview always returns false, so callers are always told no
 * prompt was shown.
 */
using UnityEngine;

public class IOSAppReviewManager : IAppReviewManager {

	public IOSAppReviewManager() {
	}

	public bool PromptAppReview()
	{
		return false;
	}


    private void PromptReviewCancelled() {
   		GameLog.info("User cancelled review");

    }

    private void DoPlatformPrompt() {
    }

}
