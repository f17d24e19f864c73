/*
 * Checks whether the attacker from a past battle can be targeted for revenge, sending the attacker
 * id and battle timestamp. Only a true opponentAvailable calls the success handler. Anything else,
 * including a null reply or a missing flag, calls the failure handler with the server's reason or
 * "Unknown".
 */
using System;

public class ROTryGetPvpOpponentInfoTransaction : BaseTransaction
{
	public PvpBattleResult revengeTarget;

	public ROTryGetPvpOpponentInfoTransaction(PvpBattleResult target)
	{
		revengeTarget = target;
		Service = "PvpService";
		Method = "TryGetOpponent";
		Args["opponentId"] = target.AttackerId;
		Args["battleTimeStamp"] = target.BattleTimestamp;
		FlushImmediately = true;
	}

	public override void onComplete()
	{
		if (ResultsRaw != null && ResultsRaw.ContainsKey("opponentAvailable") && Convert.ToBoolean(ResultsRaw["opponentAvailable"]))
		{
			ServiceLocator.PvpManager.OnTryRevengeSuccess(revengeTarget);
			return;
		}
		string reason = "Unknown";
		if (ResultsRaw != null && ResultsRaw.ContainsKey("reason"))
		{
			// Becomes null if reason is not a string.
			reason = ResultsRaw["reason"] as string;
		}
		ServiceLocator.PvpManager.OnTryRevengeFailed(revengeTarget, reason);
	}
}
