/// <summary>
/// Asks the user service to pre-roll a decision point by id, flushed immediately; completion only
/// runs base handling.
/// </summary>
public class PreRollDecisionPointTransaction : BaseTransaction
{
	public PreRollDecisionPointTransaction(string decisionId)
	{
		Service = "UserService";
		Method = "PreRollDecisionPoint";
		Args["decisionId"] = decisionId;
		FlushImmediately = true;
	}

	public override void onComplete()
	{
		base.onComplete();
	}
}
