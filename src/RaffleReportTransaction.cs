/// <summary>
/// Reports raffle state to the user service. The state argument joins the state and ticket count,
/// so state "a" with 3 tickets gives "a:3".
/// </summary>
public class RaffleReportTransaction : BaseTransaction
{
	public RaffleReportTransaction(string state, int ticketCount)
	{
		Service = "UserService";
		Method = "RaffleReport";
		Args["state"] = state + ":" + ticketCount;
		Args["ticketsAwarded"] = ticketCount;
	}

	public override void onComplete()
	{
		base.onComplete();
	}
}
