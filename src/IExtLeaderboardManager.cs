/// <summary>
/// The platform's leaderboard service, held by ServiceLocator.ExternalLeaderboards.
/// </summary>
public interface IExtLeaderboardManager
{
	void Init();
}
