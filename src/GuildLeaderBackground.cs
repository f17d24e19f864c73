using UnityEngine;

/// <summary>
/// Backdrop of the guild hero slot in the leader row: shows whether a rented guild hero fills it.
/// </summary>
public class GuildLeaderBackground : MonoBehaviour
{
	public GameObject OccupiedRoot;

	public GameObject EmptyRoot;

	public void Setup(string heroId, bool occupied)
	{
		OccupiedRoot.SetActive(occupied);
		EmptyRoot.SetActive(!occupied);
	}
}
