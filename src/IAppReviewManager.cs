/// <summary>
/// The platform's store review prompt (AndroidAppReviewManager, EditorAppReviewManager).
/// </summary>
public interface IAppReviewManager
{
}
