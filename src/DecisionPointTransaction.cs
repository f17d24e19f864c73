/*
 * Sends a decision point choice together with the chosen hero ids, flushing immediately.
 */
using System.Collections.Generic;

public class DecisionPointTransaction : BaseTransaction
{
    public DecisionPointTransaction(string decisionId, int choice, List<string> heroIds): base()
    {
        this.Service = "UserService";
        this.Method = "ChooseDecisionPoint";
        this.Args["decisionId"] = decisionId;
        this.Args["choice"] = choice;
        this.Args["heroIds"] = heroIds;
        FlushImmediately = true;
    }
    
    public override void onComplete()
    {
        base.onComplete();
    }
}
