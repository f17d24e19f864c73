/*
 * Asks UserService to end a UX script by ID; flushing can be deferred and completion does nothing.
 */
using System;

public class EndUXScriptTransaction : BaseTransaction {
	public EndUXScriptTransaction(String entityId, bool flushImmediately = true) {
		Service = "UserService";
		Method = "EndUXScript";
		Args["uxScript"] = entityId;
		this.FlushImmediately = flushImmediately;
	}

	public override void onComplete() {
	}
}
