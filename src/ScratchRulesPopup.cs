using UnityEngine;

/**
 * This is a general rules popup that will show pertient ToS info for the scratch card
 * - Any popup should have an init method for passing in a UPT
 */
public class ScratchRulesPopup : PopupBehavior {
	/// <summary>
	/// Rules popup: picks premium or basic rules text from the card's purchase cost.
	/// </summary>
	public UILabel TitleLabel;
	public UILabel BodyLabel;
	
	public ScratchRulesPopup() {
	}	
	
	public void Init(string entityTemplateId)
	{
		GameObject sc = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId, false);
		ShopItemConfigurationComponent sic = sc.GetComponent<ShopItemConfigurationComponent>();
		ScratchCardComponent scrapeCardComponent = sc.GetComponent<ScratchCardComponent>();
		var costs = scrapeCardComponent.Requirements.GetConsumeAmounts("Purchase", null);
		// Any premium key cost selects the premium rules, matching the key choice in
		// ScratchCardPopup.
		if (costs.ContainsKey("e_resource_scratch_key_premium")) {
			BodyLabel.text = JB.Loc("scratch_rules_premium");
		} else {
			BodyLabel.text = JB.Loc("scratch_rules_basic");
		}
		
		// Fill in Shop Item description
		TitleLabel.text = sic.Title;
		
		// tell the UI manager we have been loaded
		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
