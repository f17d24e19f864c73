/*
 * Saves the player's preferred defense leaders and troops to the user service, with HoldTheDoor
 * set on the transaction.
 */
using System.Collections.Generic;

public class RecordPreferredDefenseConfiguration : BaseTransaction
{
	public RecordPreferredDefenseConfiguration(List<string> leaders, List<string> troops)
	{
		Service = "UserService";
		Method = "RecordPreferredDefenseConfiguration";
		Args["leaders"] = leaders;
		Args["troops"] = troops;
		HoldTheDoor = true;
	}
}
