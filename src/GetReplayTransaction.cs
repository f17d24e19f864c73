/*
 * Fetches a PvP replay by ID while a loading screen is up, then closes that screen and either
 * hands the replay to PvpManager or shows an error popup.
 */
using System;

public class GetReplayTransaction : BaseTransaction {
	private string opponentName;
	
	public GetReplayTransaction(string replayId, string opponentScreenname) {
		WaitingScreen.OpenScreen(JB.Loc("loading"));
		opponentName = opponentScreenname;
		Service = "PvpService";
		Method = "GetReplay";
		Args["replayId"] = replayId;
		// PvpManager.ReplayId holds the requested ID from construction on; a replayError reply
		// resets it to empty.
		ServiceLocator.PvpManager.ReplayId = replayId;
		FlushImmediately = true;
	}
	
	public override void onComplete() {
		// All handling runs inside the CloseScreen callback, after the waiting screen has closed.
		WaitingScreen.CloseScreen(delegate {
			if (ResultsRaw.ContainsKey("replayError")) {
				ServiceLocator.PvpManager.ReplayId = string.Empty;
				int remoteResult = System.Convert.ToInt32(ResultsRaw["replayError"]);
				OneButtonPopup popup=ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultNoXPopup");
				// Error codes other than the two named constants get the generic unknown-error
				// message.
				if (remoteResult == GameConstants.ERROR_INVALID_USER_ID) {
					popup.Setup(JB.Loc("replay_error_title"), JB.Loc("replay_unavailable"), JB.Loc("ok_label"), null, null, false);
				} else if (remoteResult == GameConstants.USER_OUT_OF_DATE) {
					popup.Setup(JB.Loc("replay_error_title"), JB.Loc("replay_out_of_date"), JB.Loc("ok_label"), null, null, false);
				} else {
					popup.Setup(JB.Loc("replay_error_title"), JB.Loc("replay_unknown_error"), JB.Loc("ok_label"), null, null, false);
				}
			} else {
				ServiceLocator.PvpManager.HandleReplayData(this, opponentName);
			}
		});
	}
}
