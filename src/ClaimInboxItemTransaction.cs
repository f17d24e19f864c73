/*
 * Claims an inbox message by id. Optional extra key-value pairs are copied into the request
 * arguments.
 */
using System.Collections.Generic;

public class ClaimInboxItemTransaction : BaseTransaction
{
    public ClaimInboxItemTransaction(string messageId, Dictionary<string, string> newItems = null)
        : base()
    {
        this.Service = "UserService";
        this.Method = "ClaimInboxItem";
        this.Args["messageId"] = messageId;

		if (newItems != null)
		{
			// Pairs are written after messageId, so an extra entry with the key messageId would
			// replace it. A null or empty map adds nothing.
			foreach (KeyValuePair<string, string> pair in newItems)
			{
				this.Args[pair.Key] = pair.Value;
			}
		}
    }
    
    public override void onComplete()
    {
        base.onComplete();
    }
}
