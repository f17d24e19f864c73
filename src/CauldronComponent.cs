/*
 * Loads a list of shop template names from component data and scans those templates for the
 * highest ratio of first OnClaim trigger quantity to the amount consumed under the e_resource_coin
 * key on Purchase.
 */
using UnityEngine;
using System.Collections.Generic;

public class CauldronComponent : BaseComponent {
	public List<string> Shop;

	public CauldronComponent() {}

	/// <summary>
	/// Shop stays null when the key is absent or the list is empty, because the list is created
	/// only when the first entry arrives.
	/// </summary>
	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData) {
		base.InitializeComponent(entityName, componentData);

		if (componentData.ContainsKey("Shop")) {
			List<object> shops = componentData["Shop"] as List<object>;
			foreach (object shop in shops) {
				if (Shop == null) {
					Shop = new List<string>();
				}

				Shop.Add(shop.ToString());
			}
		} else {
			Shop = null;
		}
	}

	/// <summary>
	/// Returns 0 when Shop is null or no template resolves. For example, a cost of 50 and a claim
	/// quantity of 200 give a ratio of 4.
	/// </summary>
	public double GetMaxEfficiencyRate() {
		double max = 0;
		if (Shop == null) {
			return max;
		}
		foreach (string shopId in Shop) {
			GameObject entityData = ServiceLocator.EntityTemplates.getEntityTemplateByName(shopId, false);
			if (entityData != null) {
				Dictionary<string, int> costInfo = entityData.GetComponent<ShopComponent>().ShopRequirements.GetConsumeAmounts("Purchase", null);
				double costAmount = costInfo["e_resource_coin"];
				double resultAmount = entityData.GetComponent<TriggerComponent>().GetTriggersByKey("OnClaim")[0].ActionQuantity;
				double ratio = resultAmount / costAmount;
				if (ratio > max) {
					max = ratio;
				}
			}
		}
		return max;
	}
}
