/*
 * Sends the given ltoData dictionary to UserService's updateLtos; completion does nothing.
 */
using System.Collections.Generic;

public class LtoUpdateTransaction : BaseTransaction {
	public LtoUpdateTransaction(Dictionary<string, object> ltoData) {
		Service = "UserService";
		Method = "updateLtos";
		Args["ltoData"] = ltoData;
	}

	public override void onComplete() {
	}
}
