/*
 * Pings UserService with the player's online status; no data is read from the reply.
 */
using UnityEngine;

public class UserOnlinePollTransaction : BaseTransaction {

    public UserOnlinePollTransaction() {
        Service = "UserService";
		Method = "PingOnlineStatus";
	}

	public override void onComplete() {
		base.onComplete();
	}

}
