using System.Collections.Generic;

/// <summary>
/// What one round of a battle keeps about its entries (health, ability meter, ward) and what the
/// attacker did in it, by combat step: the abilities fired, the targets picked and the retreat.
/// The step lists are sent with the battle's result so it can be replayed.
/// </summary>
public class RoundBattleLog
{
	public Dictionary<string, int> EntryWards = new Dictionary<string, int>();

	protected Dictionary<string, int> m_Health = new Dictionary<string, int>();
	protected Dictionary<string, int> m_Meter = new Dictionary<string, int>();
	protected Dictionary<string, List<int>> m_AbilityTimes = new Dictionary<string, List<int>>();
	protected Dictionary<string, string> m_TargetingTimes = new Dictionary<string, string>();
	protected int m_ForfeitTime = -1;

	public RoundBattleLog()
	{
	}

	/// <summary>
	/// An entry that has no health recorded counts as 0.
	/// </summary>
	public int GetHealth(string entityId)
	{
		return m_Health.GetOrDefault(entityId, 0);
	}

	public void SetHealth(string entityId, int health)
	{
		m_Health[entityId] = health;
	}

	public int GetMeter(string entityId)
	{
		return m_Meter.GetOrDefault(entityId, 0);
	}

	public void SetMeter(string entityId, int meter)
	{
		m_Meter[entityId] = meter;
	}

	/// <summary>
	/// Records that the entry fired its ability at the current combat step.
	/// </summary>
	public void RegisterAbilityUse(string entityId)
	{
		if (!m_AbilityTimes.ContainsKey(entityId))
		{
			m_AbilityTimes[entityId] = new List<int>();
		}
		m_AbilityTimes[entityId].Add(ServiceLocator.CombatManager.ElapsedUpdates);
	}

	/// <summary>
	/// Records that the player picked the entry as target at the current combat step.
	/// </summary>
	public void RegisterAbilityTargeting(string entityId)
	{
		m_TargetingTimes[ServiceLocator.CombatManager.ElapsedUpdates.ToString()] = entityId;
	}

	/// <summary>
	/// Records the retreat at the current combat step.
	/// </summary>
	public void Forfeit()
	{
		m_ForfeitTime = ServiceLocator.CombatManager.ElapsedUpdates;
	}

	/// <summary>
	/// Entity id to the steps it fired at, in the order fired.
	/// </summary>
	public Dictionary<string, List<int>> GetAbilityTimes()
	{
		return m_AbilityTimes;
	}

	/// <summary>
	/// Step (as text) to the id of the target picked at it.
	/// </summary>
	public Dictionary<string, string> GetTargetingTimes()
	{
		return m_TargetingTimes;
	}

	/// <summary>
	/// The step of the retreat, or -1 when the player did not retreat.
	/// </summary>
	public int GetForfeitTime()
	{
		return m_ForfeitTime;
	}
}
