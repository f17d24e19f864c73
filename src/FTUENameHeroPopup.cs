/*
 * Shows the starting hero picked during the first-time flow, lets the player name it, and then
 * either confirms that hero or goes back to hero selection. Setup stores the hero and builds the
 * hero panel through SetupHeropanel, which runs Refresh, setStatsIcons and SetupProfile. It then
 * runs SetupTrait and reports the popup ready. Almost every method reads the Hero field, so Setup
 * must run first. CommitHeroSelect stores the name, registers the hero with the player, raises one
 * counter chosen by the hero's primary attribute, and queues the pick transaction before closing.
 * RedoHeroSelect destroys this popup and queues the hero selection popup again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
		
public class FTUENameHeroPopup : PopupBehavior
{
	/// <summary>
	/// Base x offset of LabelRoot. setStatsIcons adds 10 for each stat label after the first.
	/// </summary>
	protected const int LABEL_ROOT_X = 50;	

	protected string HeroEntityId;
	protected EntityPersistentData Hero;
	/* Hero Panel */
	public GameObject LabelRoot;
	public UISprite[] LabelIcons;
	public UISprite AttributeIcon;
	public GameObject[] StarSprites;
	public UILabel TitleText;
	public UILabel ClassText;
	public UILabel ClassLabelText;
	public UIButton ProcessButton;
	public UILabel ProcessButtonText;
	public UIButton StartOverButton;
	public UILabel StartOverButtonText;
	public GameObject ProfileRoot;
	public HeroPortrait HeroPortrait;	
	public UIInput NameField;
	public GameObject HighlightArrow;
	public GameObject TraitRoot;
	public UILabel TraitName;
	public UILabel TraitDescription;
	public GameObject TraitIconContainer;
	public GameObject CloseButton;
	
	/* Shared Stuff */
	public void Setup(EntityPersistentData hero)
	{
		// The popup stays hidden while its panels are filled. SetupProfile turns it back on at its
		// end.
		gameObject.SetActive(false);
		
		if (CloseButton != null) {
			CloseButton.SetActive(false);
		}
		
		// Hero must be set before SetupHeropanel and SetupTrait, because both look up its entity
		// template.
		Hero = hero;

		SetupHeropanel();
		JB.Milestone("pick_hero");
		SetupTrait();
		ServiceLocator.SoundManager.PlayClip("PortalStinger");
		// Called last, after the panels are filled and the popup is active again.
		ServiceLocator.UIManager.OnPopupReady(this);	
	}
	
	public void ShakeCamera()
	{
		(ServiceLocator.SceneManager.GetActiveScene() as MapScene).ShakeCamera(20f, 0.5f);
	}
	
	/* Hero Panel */
	public void Refresh()
	{		
		GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(Hero.EntityTemplateId);
		StatisticsComponent statComp = entityTemplate.GetComponent<StatisticsComponent>();
		TitleText.gameObject.SetActive(false);
		// With no stored name, a random full name for the template's sex comes from the
		// "e_character_names" template. It only goes into the field; the hero does not keep it
		// until OnSubmitName or CommitHeroSelect.
		if (String.IsNullOrEmpty(Hero.Stats.CustomName))
		{
			GameObject tmpComp = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_character_names");
			string fullname = tmpComp.GetComponent<HeroNamingComponent>().GetRandomFullName(statComp.Sex);
			
			NameField.value  =  fullname;
		}
		else
		{
			NameField.value = Hero.Stats.CustomName;
		}
		ProcessButton.isEnabled = true;
		HighlightArrow.SetActive(false);

		ProcessButtonText.text = JB.Loc("select_this_hero");
		StartOverButtonText.text = JB.Loc("reselect_hero");
		ClassLabelText.text = JB.Loc("hero_select_class");

		// The class name is looked up by the hero's template id in the "Classes" table.
		ClassText.text = JB.Loc(Hero.EntityTemplateId, "Classes");
	}
	
	protected void SetupHeropanel()
	{
		Refresh();
	
		NameField.gameObject.SetActive(true);	
		// The field is selected and shows the name, but the keyboard stays closed until
		// OnInputPress lifts these flags on the first tap.
		NameField.suppressKeyboard = true;
		NameField.suppressDeselect = true;
		NameField.ForceSelect();

		/* Stat Icons */
		setStatsIcons();
	
		/* Hero Profile */
		SetupProfile();
	}
	
	protected void SetupProfile()
	{
		GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(Hero.EntityTemplateId);
		
		AssetComponent assetComp = entityTemplate.GetComponent<AssetComponent>();
		
		// A template with no Profile asset shows the plain sprite on ProfileRoot instead of a
		// portrait.
		if(assetComp.Profile == null)
		{
			ProfileRoot.GetComponent<UISprite>().enabled = true;
		}
		else
		{
			HeroPortrait.Init(Hero, true);
		}
		
		gameObject.SetActive(true);
	}
	
	protected void SetupTrait()
	{
		if (TraitRoot != null)
		{
			GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(Hero.EntityTemplateId);
			
			StatisticsComponent statsComp = entityTemplate.GetComponent<StatisticsComponent>();
			List<string> allTraits = statsComp.GetAllTraits();
			
			foreach (string trait in allTraits)
			{
				GameObject traitEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(trait);
				TraitComponent tc = traitEntity.GetComponent<TraitComponent>();
			
				// Only the first trait with a non-empty CombatType is shown, and the break stops
				// the loop there. If no trait qualifies, the trait labels and icon stay as they
				// were.
				if (!String.IsNullOrEmpty(tc.CombatType))
				{
					AssetComponent assetComp = traitEntity.GetComponent<AssetComponent>();
					
					// Setup Trait Icon
					ServiceLocator.ResourceCache.Create(
						assetComp.Icon, 
						TraitIconContainer, 
						delegate (GameObject go) {
							// The icon arrives through this callback. It is parented at the
							// container's origin at unit scale and drawn at depth 2.
							TraitIconContainer.AddChild(go);
							go.transform.localPosition = Vector3.zero;
							go.transform.localScale = Vector3.one;
							go.GetComponent<UIWidget>().depth = 2;
						}, false
					);		

					TraitName.text = JB.Loc(trait, "Traits");
					TraitDescription.text = JB.Loc(trait + "_desc", "Traits");					
					break;
				}	
			}
		}
	}

	public void OnInputPress()
	{
		// Only the first press after setup changes anything, because it clears both flags.
		if (NameField.suppressKeyboard)
		{
			NameField.suppressKeyboard = false;
			NameField.suppressDeselect = false;
			NameField.ForceSelect();
		}
	}

	public void OnTyping()
	{
		// Uppercases the field only while it holds exactly one character, so the first typed
		// letter is capitalised ("a" becomes "A"). Later characters are left as typed.
		if (NameField.gameObject.activeSelf && NameField.value.Length == 1)
		{

			NameField.value = NameField.value.ToUpper();
		}
	}

	public void OnSubmitName()
	{
		// Empty or unchanged names are ignored, so Refresh and the arrow logic run only on a real
		// change.
		if (String.IsNullOrEmpty(NameField.value) || (Hero.Stats.CustomName == NameField.value)) {
			return;
		}
		
		ProcessButton.isEnabled = true;
		Hero.Stats.CustomName = NameField.value;
		Refresh();
		
		// The spotlight arrow is added only while GetSpotlightClicks on the process button still
		// returns zero.
		if (ProcessButton.GetSpotlightClicks() == 0) {
			ProcessButton.AttachSpotlightArrow(1, false);
		}
	}

	public void CommitHeroSelect()
	{
		// An empty field shows a prompt. If the hero already has a stored name, the commit still
		// goes on with that name; otherwise the check below also shows an error.
		if(string.IsNullOrEmpty(NameField.value)){
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("screenname_enter"));
		}else if(String.IsNullOrEmpty(Hero.Stats.CustomName))
		{
			
			// The field value is copied only when no name is stored yet. A name stored by
			// OnSubmitName is kept.
			Hero.Stats.CustomName = NameField.value;
		}

		if (!String.IsNullOrEmpty(Hero.Stats.CustomName))
		{
			MapScene mapScene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
			
			// Keyed by EntityId, replacing any existing entry for this hero.
			GameState.Player.Heroes[Hero.EntityId] = Hero;
			
			GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(Hero.EntityTemplateId);
			StatisticsComponent statsComp = entityTemplate.GetComponent<StatisticsComponent>();				
			
            // Any primary attribute other than "Strength" or "Agility", including null, raises the
            // Intellect counter.
            if(statsComp.PrimaryAttribute == "Strength")
			{    
				GameState.Player.incrementCounter("HouseOfStrengthUnlocked");			    
			}
			else if(statsComp.PrimaryAttribute == "Agility")
			{
				GameState.Player.incrementCounter("HouseOfAgilityUnlocked");		
			}
			else
			{
				GameState.Player.incrementCounter("HouseOfIntellectUnlocked");
			}

			
		    ServiceLocator.Stats.Count("hero", "grant", Hero.EntityTemplateId, "first", statsComp.Class, statsComp.Sex);

			// finish FTUE. 
			FTUEPickInitialHeroTransaction st1 = new FTUEPickInitialHeroTransaction(Hero);
			st1.queue();

			RefocusOnBuilding = false;
			
			Close();
			JB.Milestone("pick_hero_confirm");			
		}

		else
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("collect_hero_player_choose"), FlyupTextBehavior.ERROR);			
		}

	}

		public void RedoHeroSelect()
		{
			// This instance is flushed from the UI manager and destroyed before the selection
			// popup is queued again.
			ServiceLocator.UIManager.FlushPopup(this.gameObject);      // close FTUE NEW popup
        	UnityEngine.Object.Destroy(this.gameObject);
			// The Setup() function on the MapScene prefab handles resetting FTUE progress.
			// However, if reset before getting any heroes, progress has to be reset here.
			GameState.Player.InitialHero = null;
			
			// The new selection popup is queued by prefab name and then needs Init to fill itself.
			FTUEHeroSelectPopup popup = ServiceLocator.UIManager.QueuePopup<FTUEHeroSelectPopup>("FtueHeroSelectNewPopup");
			popup.Init();
		}

	public void setStatsIcons()
	{
		GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(Hero.EntityTemplateId);
		
		// Without a template or a StatisticsComponent, the icons, stars and attribute sprite are
		// left untouched.
		if (entityTemplate == null || !entityTemplate.HasComponent<StatisticsComponent>())
		{
			return;
		}	
		
		StatisticsComponent statsComp = entityTemplate.GetComponent<StatisticsComponent>();	
		// Labels fill the last slots of LabelIcons. With 5 icons and 2 labels, they use slots 3
		// and 4. The label count must not exceed the icon count.
		int iconCount = LabelIcons.Length - statsComp.Labels.Count;		

		for (int i = 0; i < statsComp.Labels.Count; i++)
		{							
			LabelIcons[iconCount].spriteName = StatisticsComponent.mapLabelToIcon(statsComp.Labels[i]);
			LabelIcons[iconCount].gameObject.SetActive(true);	
			iconCount++;
		}	
		
		// The root moves right by 10 for each label after the first: 3 labels give x = 50 + 20 =
		// 70, with y fixed at 270.
		int mod = LABEL_ROOT_X + (10 * (statsComp.Labels.Count - 1));
		LabelRoot.transform.localPosition = new Vector3(mod, 270, 0);
		
		// Turns on one star per evolve level, starting from the first sprite. EvolveLevel must not
		// exceed StarSprites.Length. Stars are never turned off here.
		for (int i = 0; i < Hero.Stats.EvolveLevel; ++i)
		{
			StarSprites[i].SetActive(true);
		}
		
		//Set the icon for the hero's primary attribute
		if(statsComp.PrimaryAttribute != null)
		{
			AttributeIcon.spriteName = "IconAttribute" + statsComp.PrimaryAttribute + "@sprite";
		}
	}
}
