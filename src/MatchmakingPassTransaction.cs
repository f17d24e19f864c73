/// <summary>
/// Tells the PvP service that the player passed on an opponent, sending the opponent's id and a
/// power value.
/// </summary>
public class MatchmakingPassTransaction : BaseTransaction
{
	public MatchmakingPassTransaction(string opponentId, int power)
	{
		Service = "PvpService";
		Method = "PassOnOpponent";
		Args["opponentId"] = opponentId;
		Args["power"] = power;
	}
}
