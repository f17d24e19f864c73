/*
 * Sends a chat message through UserService together with its type, payload, target channel,
 * transient flag and the caller's message id, and adds the client's current language. onComplete
 * replaces the base handling with nothing.
 */
using System.Collections.Generic;

public class SendChatMessageTransaction : BaseTransaction {
    public SendChatMessageTransaction(string messageId, string message, string messageType, Dictionary<string, string> payload, string toChannel, bool transient) {
        Service = "UserService";
        Method = "SendChatMessageTransaction";
        Args.Add("message", message);
        Args.Add("messageType", messageType);
        Args.Add("payload", payload);
        Args.Add("toChannel", toChannel);
        Args.Add("transient", transient);
        Args.Add("messageId", messageId);

        Args.Add("language", GameConstants.CurrentLanguage.ToString());
    }

    public override void onComplete() {
        // We're not expecting a reply, so ignore.
    }
}
