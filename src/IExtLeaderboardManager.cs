/// <summary>
/// The platform's leaderboard service, held by ServiceLocator.ExternalLeaderboards.
/// </summary>
public interface IExtLeaderboardManager
{
	void Init();

	bool IsEnabled();

	/// <summary>
	/// Sends the player's scores to the platform when enabled.
	/// </summary>
	void Report();
}
