/// <summary>
/// Loads another player's profile and map for viewing; the request is marked as an init transaction
/// and flushed at once. When the reply has both player and map, they go into GameState's view slots
/// with the caller's rank, and ViewPlayerScene is shown. Otherwise the leaderboard popup reopens if
/// MapScene is already active, and MapScene is shown if it is not.
/// </summary>
public class ViewUserTransaction : BaseTransaction {

	public int PlayerRank;

	public ViewUserTransaction(string playerId, int rank) : base() {
		Service = "UserService";
		Method = "ViewUser";
		Args.Add("userToView", playerId);

		IsInitTransaction = true;
		FlushImmediately = true;

		PlayerRank = rank;
	}

	public override void onComplete() {

		if (ResultsRaw.ContainsKey("player") && ResultsRaw.ContainsKey("map")) {

			GameState.ViewPlayer = new Player();
			GameState.ViewPlayer.loadFromServerData(ResultsRaw.GetSubtree("player"), false);

			GameState.ViewMap = new Map();
			GameState.ViewRank = PlayerRank;
			GameState.ViewMap.loadFromServerData(ResultsRaw.GetSubtree("map"), false);

			ServiceLocator.SceneManager.ShowScene("ViewPlayerScene", true, true);
		}
		else {
			if (ServiceLocator.SceneManager.ActiveScene == "MapScene") {
				ServiceLocator.UIManager.CancelSceneChange();
				PvpLeaderboardPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<PvpLeaderboardPopup>("PVPLeaderboardPopup");
				popup.Setup();
			}
			else {
				ServiceLocator.SceneManager.ShowScene("MapScene", true, true);
			}
		}
	}
}
