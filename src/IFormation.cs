using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A group of fighters that move together. Boundaries are the world x range the members may
/// occupy (x = least, y = greatest); a member past them holds its ground.
/// </summary>
public interface IFormation
{
	Vector2 GetBoundaries();

	List<CombatEntryComponent> GetMembers();

	bool IsOutOfBounds(CombatEntryComponent entry, Vector2 boundaries);
}
