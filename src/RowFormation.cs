using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The fighters of one combat row of a team. A row may not advance past the row in front of it
/// (AdjacentRow, the next lower row that still has members): an offense row stays a row's
/// spacing behind the rearmost member of that row, a defense row likewise on the other side. The
/// front row has no limit. Members leave when they die or break formation.
/// </summary>
public class RowFormation : IFormation
{
	public CombatTeam Team;
	public int Row;
	public RowFormation AdjacentRow;

	protected List<CombatEntryComponent> members = new List<CombatEntryComponent>();
	protected Vector2 boundaries = new Vector2(float.NegativeInfinity, float.PositiveInfinity);

	/// <summary>
	/// The distance kept between a row and the one in front of it.
	/// </summary>
	public static float RowSpacing
	{
		get { return Mathf.Abs(PvpMapScene.ROW_OFFSET.x); }
	}

	public void AddMember(CombatEntryComponent entry)
	{
		if (!members.Contains(entry))
		{
			members.Add(entry);
			entry.Formation = this;
		}
	}

	public List<CombatEntryComponent> GetMembers()
	{
		// Dead members and members that broke formation are dropped here.
		for (int i = members.Count - 1; i >= 0; i--)
		{
			CombatEntryComponent entry = members[i];
			if (entry == null || !entry.IsAlive || entry.QueueBreakFormation)
			{
				members.RemoveAt(i);
				if (entry != null && entry.Formation == this)
				{
					entry.Formation = null;
				}
			}
		}
		return members;
	}

	public Vector2 GetBoundaries()
	{
		return boundaries;
	}

	/// <summary>
	/// Recomputes the limit from the members of the row in front.
	/// </summary>
	public void UpdateBoundaries()
	{
		boundaries = new Vector2(float.NegativeInfinity, float.PositiveInfinity);
		if (AdjacentRow == null)
		{
			return;
		}

		List<CombatEntryComponent> front = AdjacentRow.GetMembers();
		if (front.Count == 0)
		{
			return;
		}

		bool isOffense = Team.IsOffense;
		float limit = isOffense ? float.PositiveInfinity : float.NegativeInfinity;
		foreach (CombatEntryComponent entry in front)
		{
			float x = entry.gameObject.transform.position.x;
			limit = isOffense ? Mathf.Min(limit, x) : Mathf.Max(limit, x);
		}

		if (isOffense)
		{
			boundaries.y = limit - RowSpacing;
		}
		else
		{
			boundaries.x = limit + RowSpacing;
		}
	}

	public bool IsOutOfBounds(CombatEntryComponent entry, Vector2 bounds)
	{
		float x = entry.gameObject.transform.position.x;
		return x < bounds.x || x > bounds.y;
	}
}
