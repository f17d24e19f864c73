/*
 * Draws a small hero pick icon: a border chosen by equipment level, evolve stars, a level label,
 * and a guild border shown when the hero data carries transient data. Init fills it from
 * persistent data. InitWithTemplate instead builds a temporary entity from a template id, feeds
 * its data to Init and keeps the entity so OnDestroy can destroy it.
 */
using UnityEngine;

public class HeroPVPPick : MonoBehaviour {

	public UISprite Border;
	public GameObject StarRoot;
	public GameObject GuildBorder;
	public UISprite[] EvolveStars;
	public UILabel LevelLabel;
	public EntityPersistentData heroData;
	
	protected GameObject SimulatedHeroGO = null;
	protected string baseName;
	protected bool Owned = true;

	/// <summary>
	/// With null data or an empty template id, only the depths are updated and the previous visuals
	/// stay as they were.
	/// </summary>
	public void Init(EntityPersistentData data = null) {
		heroData = data;
		UpdateDepth(GetComponent<UISprite>().depth);
		if (data != null && !string.IsNullOrEmpty(data.EntityTemplateId)) {
			GameObject heroEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(data.EntityTemplateId);
			StatisticsComponent templateStats = heroEntityTemplate.GetComponent<StatisticsComponent>();
			if (data.Transient != null) {
				GuildBorder.SetActive(true);
			} else {
				GuildBorder.SetActive(false);
			}
			SetBorder((int)heroData.Stats.EquipmentLevel);
			SetEvolveStars((int)heroData.Stats.EvolveLevel);
			SetLevelLabel(heroData.Stats.Level);
		}
	}
	
	public void InitWithTemplate(string etId) {
		UpdateDepth(GetComponent<UISprite>().depth);
		if (!string.IsNullOrEmpty(etId)) {
			GameObject heroEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(etId);
			SimulatedHeroGO = ServiceLocator.EntityTemplates.createEntityByName(etId);
			SimulatedHeroGO.GetData().Initialize(SimulatedHeroGO);
			Init(SimulatedHeroGO.GetData());
		}
	}
	
	public void Refresh() {
		Init(heroData);
	}
	
	/// <summary>
	/// Layers the children above this sprite: the border at depth + 3 and the stars at depth + 4,
	/// so depth 10 gives 13 and 14.
	/// </summary>
	public void UpdateDepth(int depth) {
		GetComponent<UISprite>().depth = depth;
		if (this.Border != null) {
			this.Border.depth = depth + 3;
		}
		
		if (this.StarRoot != null) {
			foreach (UISprite s in EvolveStars) {
				s.depth = depth + 4;
			}
		}
	}
	
	public void Clear() {	
		this.Border.gameObject.SetActive(false);
		for (int i = 0; i < this.EvolveStars.Length; i++) {
			this.EvolveStars[i].gameObject.SetActive(false);
		}
	}
	
	public void SetLevelLabel(int level) {
		this.LevelLabel.gameObject.SetActive(true);
		this.LevelLabel.text = level.ToString("N0");
	}
	
	public void SetBorder(int level) {
		if (this.Border == null) {
			return;
		}
		
		// Width and height are saved before the sprite swap and written back afterwards, so the
		// border keeps its laid-out size.
		int width = this.Border.width;
		int height = this.Border.height;
		this.Border.spriteName = HeroChiclet.GetBorderSpriteName(level);
		this.Border.width = width;
		this.Border.height = height;
		this.Border.gameObject.SetActive(true);
	}
	
	public void SetEvolveStars(int level) {
		if (this.StarRoot == null) return;
		
		for (int i = 0; i < EvolveStars.Length; i++) {
			EvolveStars[i].gameObject.SetActive(i < level);
		}
		// Shifts the star row left as stars are added: level 1 sits at x = 86 and level 3 at 86 -
		// 2 * 5.6 = 74.8.
		StarRoot.transform.setLocalX(86f-((float)level-1)*5.6f);
	}
	
	public void OnDestroy() {
		if (SimulatedHeroGO != null) {
			Object.Destroy(SimulatedHeroGO);
		}
	}
	
	#region Static

	/// <summary>
	/// Levels 0 to 9 map to rim sprites, and any other level falls through to the default name.
	/// </summary>
	public static string GetBorderSpriteName(int level) {
		switch (level) {
			case 0: return "WhiteRim01@sprite";
			case 1: return "GreenRim01@sprite";
			case 2: return "GreenRim02@sprite";
			case 3: return "BlueRim01@sprite";
			case 4: return "BlueRim02@sprite";
			case 5: return "BlueRim03@sprite";
			case 6: return "PurpleRim01@sprite";
			case 7: return "PurpleRim02@sprite";
			case 8: return "PurpleRim03@sprite";
			case 9: return "PurpleRim04@sprite";
		}
		
		return "WhiteRim01";
	}
	#endregion
}
