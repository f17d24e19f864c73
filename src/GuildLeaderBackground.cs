using UnityEngine;

/// <summary>
/// Backdrop of the guild hero slot in the leader row: shows whether a rented guild hero fills it.
/// </summary>
public class GuildLeaderBackground : MonoBehaviour
{
	public GameObject OccupiedRoot;

	public GameObject EmptyRoot;

	public UILabel SlotLabel;

	public string HeroId;

	public void Setup(string heroId, bool occupied)
	{
		HeroId = heroId;
		OccupiedRoot.SetActive(occupied);
		EmptyRoot.SetActive(!occupied);
		SlotLabel.text = occupied ? JB.Loc("guild_hero_slot_filled") : JB.Loc("guild_hero_slot_empty");
	}
}
