/*
 * Runs the hero-choice screen of the first-time flow. StartSequence shows the flash and hides the
 * main content until EndSequence reverses the flash, while Init skips the animation by stopping
 * tweens at their end values. Both paths run Setup, which checks the classes of the player's
 * initial and second heroes. It adds highlight prefabs and a backing only for classes not yet
 * owned. Each Pick method chooses a template name, using a player template when there is no
 * initial hero yet, records it and closes the popup.
 */
using UnityEngine;

public class FTUEHeroSelectPopup : PopupBehavior {

	public GameObject MainContainer;
	public GameObject FlashIn;
	public GameObject FlashOut;
	
	public UISprite FighterBacking;
	public UISprite RogueBacking;
	public UISprite MagicianBacking;
	
	public UISprite GradientFade;
	
	public GameObject FighterMaleRoot;
	public GameObject FighterFemaleRoot;
	
	public GameObject MagicianMaleRoot;
	public GameObject MagicianFemaleRoot;
	
	public GameObject RogueMaleRoot;
	public GameObject RogueFemaleRoot;

	//Tween GameObjects
	public GameObject TitleLabel;
	public GameObject DescriptionLabel;
	public GameObject[] TweenOrnaments;
	
	//------------------------------------------
	//Initialize, do not call Init in this class
	//------------------------------------------
	//First, start the FTUE animation
	public void StartSequence() {
		// Setup runs while the flash is showing, and the main content stays hidden until
		// EndSequence turns it back on.
		FlashIn.SetActive(true);
		Setup();
		MainContainer.SetActive(false);
	}
	
	//Second, end the FTUE animation
	public void EndSequence() {
		MainContainer.SetActive(true);
		// Replacing onFinished with an empty list drops the flash tween's callbacks before it
		// plays backward, so finishing the reverse runs none of them.
		FlashIn.GetComponent<TweenAlpha>().onFinished = new System.Collections.Generic.List<EventDelegate>();
		FlashIn.GetComponent<TweenAlpha>().PlayReverse();
	}
	
	//Either initialize popup to its final state (start the game)
	//	or Initialize popup to begin its FTUE animation
	public void Init() {
		disableTweens();
		MainContainer.SetActive(true);
		Setup();
	}
	
	//------------------------------------------
	//Private Methods
	//------------------------------------------
	//Disable all ongoing animations and have all initialize to what they would be in their normal state
	protected void disableTweens() {
		//Tweeners on the Title and the Description Labels
		TitleLabel.GetComponent<TweenAlpha>().enabled = false;
		// Opaque white is the end value of the fade, so the label looks as if its tween had
		// finished.
		TitleLabel.GetComponent<UILabel>().color = new Color(1f, 1f, 1f, 1f);
		
		TitleLabel.GetComponent<TweenScale>().enabled = false;
		TitleLabel.transform.localScale = Vector3.one;
		
		DescriptionLabel.GetComponent<TweenAlpha>().enabled = false;
		DescriptionLabel.GetComponent<UILabel>().color = new Color(1f, 1f, 1f, 1f);
		
		//Ornaments
		for(int i = 0; i < TweenOrnaments.Length; i++) {
			// An ornament may lack either tween or sprite type, so each component is checked
			// before use.
			if(TweenOrnaments[i].HasComponent<TweenAlpha>()) TweenOrnaments[i].GetComponent<TweenAlpha>().enabled = false;
			if(TweenOrnaments[i].HasComponent<TweenScale>()) {
				TweenOrnaments[i].GetComponent<TweenScale>().enabled = false;
				TweenOrnaments[i].transform.localScale = Vector3.one;
			}
			//Sprites
			if(TweenOrnaments[i].HasComponent<UIGradientSprite>()) TweenOrnaments[i].GetComponent<UIGradientSprite>().color = new Color(1f, 1f, 1f, 1f);
			if(TweenOrnaments[i].HasComponent<UISprite>()) TweenOrnaments[i].GetComponent<UISprite>().color = new Color(1f, 1f, 1f, 1f);
		}
	}
	
	protected void Setup() {	
		ShowUnderlay = false;
		
		bool fighter = false;
		bool rogue = false;
		bool magician = false;
		
		if(!string.IsNullOrEmpty(GameState.Player.InitialHero)) {
			// Heroes must hold the id stored in InitialHero; the same holds for SecondHero below.
			EntityPersistentData d = GameState.Player.Heroes[GameState.Player.InitialHero];
			GameObject t = ServiceLocator.EntityTemplates.getEntityTemplateByName(d.EntityTemplateId);
			StatisticsComponent s = t.GetComponent<StatisticsComponent>();
			
			// The |= means a class counts as owned if either hero has it. For example, an initial
			// Rogue and a second Fighter leave only magician false.
			fighter |= s.Class == "Fighter";
			rogue |= s.Class == "Rogue";
			magician |= s.Class == "Magician";			
		}
		
		if(!string.IsNullOrEmpty(GameState.Player.SecondHero)) {
			EntityPersistentData d = GameState.Player.Heroes[GameState.Player.SecondHero];
			GameObject t = ServiceLocator.EntityTemplates.getEntityTemplateByName(d.EntityTemplateId);
			StatisticsComponent s = t.GetComponent<StatisticsComponent>();
			
			fighter |= s.Class == "Fighter";
			rogue |= s.Class == "Rogue";
			magician |= s.Class == "Magician";			
		}
		
		//Since FTUE was taken from a 800px wide phone, we can assume anything that can fit is greater than 1
		float scaleMultiplier = (float)ServiceLocator.UIManager.ActiveHeight / 800.0f;
		if(scaleMultiplier > 1) scaleMultiplier = 1;
		
		if(!fighter) {
			GameObject m_fighter_highlight = ServiceLocator.ResourceCache.FetchPrefabFromDisk("m_fighter_highlight");
			FighterMaleRoot.AddChild(m_fighter_highlight);
			m_fighter_highlight.transform.localPosition = Vector3.zero;
			// The negative x scale mirrors the prefab sideways; only the male fighter and female
			// rogue highlights are mirrored.
			m_fighter_highlight.transform.localScale = new Vector3(-scaleMultiplier, scaleMultiplier);
			
			GameObject f_fighter_highlight = ServiceLocator.ResourceCache.FetchPrefabFromDisk("f_fighter_highlight");
			FighterFemaleRoot.AddChild(f_fighter_highlight);
			f_fighter_highlight.transform.localPosition = Vector3.zero;
			f_fighter_highlight.transform.localScale = new Vector3(scaleMultiplier, scaleMultiplier);
		}
		
		if(!magician) {
			GameObject m_magician_highlight = ServiceLocator.ResourceCache.FetchPrefabFromDisk("m_magician_highlight");
			MagicianMaleRoot.AddChild(m_magician_highlight);
			m_magician_highlight.transform.localPosition = Vector3.zero;
			m_magician_highlight.transform.localScale = new Vector3(scaleMultiplier, scaleMultiplier);
			
			GameObject f_magician_highlight = ServiceLocator.ResourceCache.FetchPrefabFromDisk("f_magician_highlight");
			MagicianFemaleRoot.AddChild(f_magician_highlight);
			f_magician_highlight.transform.localPosition = Vector3.zero;
			f_magician_highlight.transform.localScale = new Vector3(scaleMultiplier, scaleMultiplier);
		}
		
		if(!rogue) {
			GameObject m_rogue_highlight = ServiceLocator.ResourceCache.FetchPrefabFromDisk("m_rogue_highlight");
			RogueMaleRoot.AddChild(m_rogue_highlight);
			m_rogue_highlight.transform.localPosition = Vector3.zero;
			m_rogue_highlight.transform.localScale = new Vector3(scaleMultiplier, scaleMultiplier);
			
			GameObject f_rogue_highlight = ServiceLocator.ResourceCache.FetchPrefabFromDisk("f_rogue_highlight");
			RogueFemaleRoot.AddChild(f_rogue_highlight);
			f_rogue_highlight.transform.localPosition = Vector3.zero;
			f_rogue_highlight.transform.localScale = new Vector3(-scaleMultiplier, scaleMultiplier);
		}
		
		// A backing is shown only for a class the player does not own, matching the highlights
		// added above.
		FighterBacking.gameObject.SetActive(!fighter);
		RogueBacking.gameObject.SetActive(!rogue);
		MagicianBacking.gameObject.SetActive(!magician);
		
		ServiceLocator.UIManager.OnPopupReady(this);
	}
	
	//Pick Hero Button Callbacks
	public void PickFighterMale() { 
		// Uses the "e_hero_" template by default and switches to "e_player_" when there is no
		// initial hero yet. All six Pick methods follow this rule.
		string etid = "e_hero_fighter_male";
		if(string.IsNullOrEmpty(GameState.Player.InitialHero)) etid = "e_player_fighter_male";
		GameState.Player.PickFTUEHero(etid);
		Close(); 
	}
	
	public void PickFighterFemale() { 
		string etid = "e_hero_fighter_female";
		if(string.IsNullOrEmpty(GameState.Player.InitialHero)) etid = "e_player_fighter_female";
		GameState.Player.PickFTUEHero(etid);
		Close(); 
	}
	
	public void PickMagicianMale() { 
		string etid = "e_hero_magician_male";
		if(string.IsNullOrEmpty(GameState.Player.InitialHero)) etid = "e_player_magician_male";
		GameState.Player.PickFTUEHero(etid);
		Close(); 
	}
	
	public void PickMagicianFemale() { 
		string etid = "e_hero_magician_female";
		if(string.IsNullOrEmpty(GameState.Player.InitialHero)) etid = "e_player_magician_female";
		GameState.Player.PickFTUEHero(etid);
		Close(); 
	}
	
	public void PickRogueMale() {
		string etid = "e_hero_rogue_male";
		if(string.IsNullOrEmpty(GameState.Player.InitialHero)) etid = "e_player_rogue_male";
		GameState.Player.PickFTUEHero(etid);
		Close(); 
	}
	
	public void PickRogueFemale() {
		string etid = "e_hero_rogue_female";
		if(string.IsNullOrEmpty(GameState.Player.InitialHero)) etid = "e_player_rogue_female";
		GameState.Player.PickFTUEHero(etid);
		Close(); 
	}
}
