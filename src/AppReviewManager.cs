/// <summary>
/// Decides when to show the review prompt. The flag has_seen_app_review_prompt counts views, and -1
/// means the player already went to the store.
/// </summary>
public class AppReviewManager 
{
	public const int MAX_VIEWS = 2;
	public const int NUM_DAYS_BETWEEN_VIEWS = 2;
	public const int REQUIRED_PLAYER_HAPPINESS = 1;
	
	public AppReviewManager()
	{
	}
	
	/// <summary>
	/// Prompt AppReview functionality.
	/// We will only show this popup when the player is close and well invested in the game.
	/// </summary>
	public bool PromptAppReview()
	{
		if (!GameConstants.RATE_APP_ENABLED || GameConstants.IS_KINDLE)
		{
			return false;
		}
		
		bool success = false;
		
		// Only run the check if enabled by QA.
		if(GameState.Player.GetCounterValue("show_app_review_prompt") > 0)
		{
			int timesSeen = (int)GameState.Player.GetFlagValue("has_seen_app_review_prompt");
			// The first prompt ignores the day gap and happiness checks. Later prompts need fewer
			// than MAX_VIEWS views, at least NUM_DAYS_BETWEEN_VIEWS days since the last one, and
			// enough happiness. With MAX_VIEWS at 2, only one repeat is possible.
			if(timesSeen == 0 || (timesSeen != -1 && timesSeen < MAX_VIEWS && Util.GetDaysPassed("app_review_last_seen") >= NUM_DAYS_BETWEEN_VIEWS && GameState.Player.Happiness >= REQUIRED_PLAYER_HAPPINESS))
			{
				// Increment the times the popup has been seen and update the last attempt time to now.
				GameState.Player.setFlag("has_seen_app_review_prompt", timesSeen + 1);
				// Game time is stored in seconds, since the millisecond value is divided by 1000
				// and cast to int.
				GameState.Player.setFlag("app_review_last_seen", (int)(ServiceLocator.time.gameTime / 1000d));

				// Still used if you need to prequalify the popup and check feedback.
				if(GameConstants.APP_REVIEW_PROMPT_PREQUALIFY)
				{
					RateAppPopup popup = ServiceLocator.UIManager.QueuePopup<RateAppPopup>("RateAppPopup");
					popup.Setup();
				}
				// Right to the platform prompt.
				else
				{
					DoPlatformPrompt();
				}
			
				success = true;
			}
		}
		
		return success;
	}
    
	//=================================
	// HANDLE USER RESPONSES PER PLATFORM
	//=================================
	
	/// <summary>
	/// The user has said no thanks to our rate app popup.
	/// </summary>
   	public void PromptReviewCancelled()
	{
		ServiceLocator.Stats.Count("PopUp.Rate.NotNow");
		GameLog.info ("User cancelled review");
	}
	
	/// <summary>
	/// The user has decided to navigate to the app store and provide us a review directly.
	/// </summary>
	public void DoPlatformPrompt()
	{
		ServiceLocator.Stats.Count("PopUp.Rate.Rate");
		
		// Setting -1 stops every future prompt, because the check in PromptAppReview requires
		// timesSeen to be something other than -1.
		GameState.Player.setFlag("has_seen_app_review_prompt", -1);
		
		if(GameConstants.RATE_APP_INCENTIVE_ENABLED)
		{
			RateAppRewardTransaction rateAppTran = new RateAppRewardTransaction();
			rateAppTran.queue();
		}

		UnityEngine.Application.OpenURL(GameConstants.GOOGLE_PLAY_LINK + "&reviewId=0");
	}
}
