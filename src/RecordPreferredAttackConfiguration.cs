/*
 * Saves the player's preferred attack leaders and troops to the user service, with HoldTheDoor set
 * on the transaction.
 */
using System.Collections.Generic;

public class RecordPreferredAttackConfiguration : BaseTransaction
{
	public RecordPreferredAttackConfiguration(List<string> leaders, List<string> troops)
	{
		Service = "UserService";
		Method = "RecordPreferredAttackConfiguration";
		Args["leaders"] = leaders;
		Args["troops"] = troops;
		HoldTheDoor = true;
	}
}
