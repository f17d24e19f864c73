using UnityEngine;

/// <summary>
/// Garrison info popup: the player's troop and leader caps.
/// </summary>
public class GarrisonInfoPopup : InfoPopup
{
	public UILabel TroopLabel;
	public UILabel LeaderLabel;

	public override void Init(string entityId, GameObject entityTemplate, EntityPersistentData persistentData)
	{
		base.Init(entityId, entityTemplate, persistentData);

		// The caps are the player's live counters, raised by each garrison level.
		currentValue = GameState.Player.GetCounterValue("ArmyMax");
		capacityValue = GameState.Player.GetCounterValue("LeaderMax");
		TroopLabel.text = JB.LocWithParams("max_troop_slots_label", Hash.Create("number", currentValue.ToString("N0"), "incrementText", string.Empty));
		LeaderLabel.text = JB.LocWithParams("max_leader_slots_label", Hash.Create("number", capacityValue.ToString("N0"), "incrementText", string.Empty));

		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
