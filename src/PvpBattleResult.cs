using System.Collections.Generic;

/// <summary>
/// The outcome of one PvP battle, as the attacker's result screen shows it and as the defender's
/// battle log keeps it: who fought, trophies won and lost, the coins and materials taken (stolen
/// from storage plus bonus), extra loot, and the replay and taunt attached to it.
/// </summary>
public class PvpBattleResult
{
	public string AttackerId;
	public string AttackerName;
	public string DefenderName;
	public int AttackerTrophyDelta;
	public int DefenderTrophyDelta;
	public int VictoryStars;
	public int TotalCoins;
	public int TotalMaterials;
	public int StolenCoins;
	public int StolenMaterials;
	public int BonusCoins;
	public int BonusMaterials;
	public Dictionary<string, int> ExtraRewards = new Dictionary<string, int>();
	/// <summary>
	/// Server time of the battle, in seconds.
	/// </summary>
	public double BattleTimestamp;
	public int LastPower;
	public bool WasDefended;
	public bool HasBeenRevenged;
	public string ReplayId;
	public string TauntId;

	public PvpBattleResult()
	{
	}

	public bool HasExtraRewards
	{
		get { return ExtraRewards.Count > 0; }
	}

	/// <summary>
	/// Absent keys leave the defaults: no stars, nothing taken, no replay or taunt.
	/// </summary>
	public void loadFromServerData(Dictionary<string, object> data)
	{
		AttackerId = data.SafeGetString("AttackerId", null);
		AttackerName = data.SafeGetString("AttackerName", null);
		DefenderName = data.SafeGetString("DefenderName", null);
		AttackerTrophyDelta = data.SafeGetInt("AttackerTrophyDelta", 0);
		DefenderTrophyDelta = data.SafeGetInt("DefenderTrophyDelta", 0);
		VictoryStars = data.SafeGetInt("VictoryStars", 0);
		TotalCoins = data.SafeGetInt("TotalCoins", 0);
		TotalMaterials = data.SafeGetInt("TotalMaterials", 0);
		StolenCoins = data.SafeGetInt("StolenCoins", 0);
		StolenMaterials = data.SafeGetInt("StolenMaterials", 0);
		BonusCoins = data.SafeGetInt("BonusCoins", 0);
		BonusMaterials = data.SafeGetInt("BonusMaterials", 0);
		BattleTimestamp = data.SafeGetDouble("BattleTimestamp", 0);
		LastPower = data.SafeGetInt("LastPower", 0);
		WasDefended = data.SafeGetBool("WasDefended", false);
		HasBeenRevenged = data.SafeGetBool("HasBeenRevenged", false);
		ReplayId = data.SafeGetString("ReplayId", null);
		TauntId = data.SafeGetString("TauntId", null);

		ExtraRewards = new Dictionary<string, int>();
		Dictionary<string, object> extra = data.GetSubtree("ExtraRewards");
		if (extra != null)
		{
			foreach (KeyValuePair<string, object> kvp in extra)
			{
				ExtraRewards[kvp.Key] = System.Convert.ToInt32(kvp.Value);
			}
		}
	}
}
