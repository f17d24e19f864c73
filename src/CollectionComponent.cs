/*
 * Reads equipment names from component data. Equipment stays null when the key is missing or the
 * list is empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class CollectionComponent : BaseComponent {
	public List<string> Equipment;

	public CollectionComponent() {}

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData) {
		base.InitializeComponent(entityName, componentData);

		if (componentData.ContainsKey("Equipment")) {
			List<object> equipments = componentData["Equipment"] as List<object>;
			foreach (object equipment in equipments) {
				if (Equipment == null) {
					Equipment = new List<string>();
				}

				Equipment.Add(equipment.ToString());
			}
		} else {
			Equipment = null;
		}
	}
}
