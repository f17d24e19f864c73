/// <summary>
/// Review manager that never prompts: PromptAppReview always returns false.
/// </summary>
public class EditorAppReviewManager : IAppReviewManager {

	public EditorAppReviewManager() {
	}

	public bool PromptAppReview() {
		return false;
	}


	private void PromptReviewCancelled() {
		GameLog.info("User cancelled review");

	}

	private void DoPlatformPrompt() {
		GameLog.info("Platform prompt goes here!");
	}
}
