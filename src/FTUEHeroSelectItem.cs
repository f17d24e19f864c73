/*
 * Shows one hero to pick: setup loads the template's statistics into the portrait and localises
 * the class name and description. Selecting records the hero with the player and closes the parent
 * popup passed to setup.
 */
using UnityEngine;

public class FTUEHeroSelectItem : MonoBehaviour {

	public HeroPortrait HeroPortrait;
	public UILabel ClassName;
	public UILabel Description;

	protected string EntityTemplateId;
	protected FTUEHeroSelectPopup Parent;
	
	public void SetupWithEntityTemplateId(string entityTemplateId, FTUEHeroSelectPopup parent) {
		this.EntityTemplateId = entityTemplateId;
		this.Parent = parent;

		GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
		StatisticsComponent stats = template.GetComponent<StatisticsComponent>();
	
		HeroPortrait.InitWithStatsComp(stats, true);

		this.ClassName.text = JB.Loc(stats.Class + "_name");
		this.Description.text = JB.Loc(stats.Class + "_desc");
	}
	
	public void SelectHero() {	
		GameState.Player.PickFTUEHero(EntityTemplateId);
		Parent.Close();
	}
}
