/*
 * Holds a cauldron's saved production state: what is being produced and its start value, loaded
 * with null and 0 as defaults.
 */
using UnityEngine;
using System.Collections.Generic;

public class CauldronData : BaseComponentPersistentData {
	public string CurrentlyProducing;
	public double ProductionStart;

	public CauldronData() {}

	public override void LoadPersistentData(Dictionary<string, System.Object> componentData, EntityPersistentData bag) {
		CurrentlyProducing = componentData.SafeGetString("CurrentlyProducing", null);
		ProductionStart = componentData.SafeGetDouble("ProductionStart", 0);

		Data = bag;
	}

	public void RushProduction() {
		ProductionStart = 1;
	}

	/// <summary>
	/// Resets both fields to the same defaults that loading uses when no saved values exist.
	/// </summary>
	public void Init() {
		CurrentlyProducing = null;
		ProductionStart = 0;
	}
}
