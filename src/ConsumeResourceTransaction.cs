/*
 * Consumes a named consumable, sending an optional context map.
 */
using System.Collections.Generic;

public class ConsumeResourceTransaction : BaseTransaction
{
    public ConsumeResourceTransaction(string consumableName, Dictionary<string, string> context = null)
        : base()
    {
        this.Service = "ConsumableService";
        this.Method = "consumeItem";
        this.Args["consumableName"] = consumableName;
        // The key is always sent, holding null when no context is given.
        this.Args["context"] = context;
    }

    public override void onComplete()
    {
        base.onComplete();
    }
}
