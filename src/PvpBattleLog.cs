using System.Collections.Generic;

/// <summary>
/// The log of one battle: a round log for each round fought, in order.
/// </summary>
public class PvpBattleLog
{
	public List<RoundBattleLog> RoundLogs = new List<RoundBattleLog>();

	public PvpBattleLog()
	{
	}
}
