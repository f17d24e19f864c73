/*
 * Polls the user service for PvP lock status, stores any returned pvpLocked flag on the PvP
 * manager, and reports the manager's flag to an optional under-attack popup.
 */
using System;

public class PollPvpStatusTransaction : BaseTransaction
{
	public UnderAttackPopup popup;

	public PollPvpStatusTransaction(UnderAttackPopup pop)
	{
		popup = pop;
		Service = "UserService";
		Method = "PollPVPStatus";
	}

	public override void onComplete()
	{
		if (ResultsRaw.ContainsKey("pvpLocked"))
		{
			ServiceLocator.PvpManager.PvpLocked = Convert.ToBoolean(ResultsRaw["pvpLocked"]);
		}
		if (popup != null)
		{
			// The popup gets the manager's current value, which is the previous value when the
			// reply lacked pvpLocked.
			popup.HandlePollResults(ServiceLocator.PvpManager.PvpLocked);
		}
		base.onComplete();
	}
}
