using UnityEngine;

/// <summary>
/// PvP-centric values that define this entity's performance during combat.
/// These values are the same regardless of level, evolution or player's advancements.
/// </summary>
public class PvpUnitComponent : BaseComponent
{
	/// <summary>
	/// Plain data fields filled from component data; CombatSpeed defaults to 1 when not set.
	/// </summary>
	public int Power;
	public int Structure;
	public double Defense;
	public string BaseAbility;
	public int CombatSpeed = 1;

	public PvpUnitComponent() { }
}
