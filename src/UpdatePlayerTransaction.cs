/// <summary>
/// Sends the authenticated screen name to UserService under the key Screenname and flushes at once.
/// </summary>
public class UpdatePlayerTransaction : BaseTransaction {

    public UpdatePlayerTransaction() : base() {
        Service = "UserService";
		Method = "updatePlayerInfo";
		Args.Add("Screenname", GameState.Authentication.ScreenName);
    	FlushImmediately = true;
	}

	public override void onComplete() {
		base.onComplete();
	}
}
