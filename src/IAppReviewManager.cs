/// <summary>
/// The platform's store review prompt.
/// </summary>
public interface IAppReviewManager
{
	/// <summary>
	/// True when the platform showed its review prompt.
	/// </summary>
	bool PromptAppReview();
}
