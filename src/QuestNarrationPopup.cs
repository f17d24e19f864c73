/*
 * Shows a queue of quest narration elements one at a time in a popup: Queue methods append or
 * insert elements, and the element at index 0 is always the one on screen. PumpNarrativeQueue
 * sends that head element to a Display method by type, and StepNarrativeQueue removes it, resets
 * the decision widgets and shows the next one, closing the popup once the queue is empty. Body
 * text appears through the typewriter overrides, which fade the whole text in and then reveal
 * decision buttons and an optional countdown. Hero portraits and the names of the speakers on each
 * side are static, so they outlive one popup and can carry on into the next conversation's popup.
 * ChooseOption checks requirements, fires the option's triggers, queues a transaction and then
 * steps the queue, either at once or after a trait flyup has finished.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class QuestNarrationPopup : PopupBehavior, ITypewriterInterface
{
	/// <summary>
	/// Scene references wired on the popup prefab; the Display methods toggle and resize them for
	/// each element.
	/// </summary>
	public UILabel                  BodyText;
	public UILabel                  TitleText;
	public GameObject               TimerRoot;
	public UISprite                 TimerBar;
	public GameObject               NextButton;
	public UILabel                  NextButtonLabel;
	public UILabel                  IconText;
	public UIButton[]               DecisionOptionButtons;
	public UIButton[]               SpecialDecisionOptionButtons;
	public UILabel[]                DecisionOptionLabels;
	public UIButton                 SkipButton;
	public GameObject               NarrativeRoot;
	public GameObject               DecisionRoot;
	public GameObject               VillianSprite;
	public GameObject               DialogSprite;
	public GameObject               NonDialogSprite;
	public GameObject               IconRoot;
	
	/// <summary>
	/// Set true by PlayOpenAnim before any portrait callback can run; the portrait In methods slide
	/// the narrative panel in only while this is false.
	/// </summary>
	protected bool                  StartedHeroDialogTween;
	/// <summary>
	/// Gates onUpdateTypewriter, which holds hero text back while this is false; set by
	/// PlayOpenAnim and by the iTween completion message FinishedPortraitTween.
	/// </summary>
	protected bool                  FinishedHeroDialogTween;
	/// <summary>
	/// Quest the narration belongs to, taken in Init; it feeds requirement checks, QuestTask_ hero
	/// lookups and the decision transaction's hero list, and can stay null.
	/// </summary>
	protected EntityPersistentData  questData;
	/// <summary>
	/// Template id of the latest Queue call (hero, blank or describe), passed to
	/// TriggerNarrativeAction when an option is chosen.
	/// </summary>
	protected string                ETID;
	/// <summary>
	/// False while text is fading in; OnClick ignores taps until StopTyping sets it back to true.
	/// </summary>
	protected bool                  CanClick;
	protected List<QuestNarrationElement> NarrationElements = new List<QuestNarrationElement>();

	/// <summary>
	/// Static, so portraits and speaker names survive Close when PlayCloseAnim sees another
	/// conversation waiting; DisplayHeroNarrative compares the speakers with each element's Actor
	/// to reuse a portrait.
	/// </summary>
	protected static HeroPortrait   HeroPortraitLeft;
	protected static HeroPortrait   HeroPortraitRight;
	protected static string         LeftSpeaker;
	protected static string         RightSpeaker;
	
	/// <summary>
	/// Base panel depth for portraits; decision buttons use one above it so they draw over a
	/// portrait.
	/// </summary>
	private const int               HERO_PORTRAIT_DEPTH = 1000;
	protected GameObject            TraitsFlyup;
	/// <summary>
	/// Set once the timer bar starts changing color, so onUpdateCountdown starts ColorShift only
	/// one time.
	/// </summary>
	private bool                    colorShifting;

	/// <summary>
	/// Takes the last actioned quest as context, or null if there is none, clears the body text and
	/// tells the UI manager the popup is ready.
	/// </summary>
	public void Init()
	{
		questData = null;
		string questEtid = null;
		if ( null != ServiceLocator.QuestManager.LastActionedQuest )
		{
			questData = ServiceLocator.QuestManager.LastActionedQuest;
		}

		BodyText.text = string.Empty;
		ServiceLocator.UIManager.OnPopupReady( this );
	}
	
	/// <summary>
	/// Chooses how the popup opens; isBlocking is true only when no portrait exists yet from an
	/// earlier narrative popup.
	/// </summary>
	public override void PlayOpenAnim()
	{
		// If we are the first one to show a narrative, block timing stuff on heroes if they exist
		bool isBlocking = null == HeroPortraitLeft && null == HeroPortraitRight;
		
		// Deselect current selection
		MapScene currentScene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
		if (null != currentScene)
		{
			currentScene.DeselectActiveFixture ();		
		}
		
		// Get rid of any flyups that may be floating around
		ServiceLocator.UIManager.ClearFlyups();
	
		// Displays the head element before the open animation, so its type can pick the opening
		// path below; an empty queue closes the popup here and leaves element null.
		QuestNarrationElement element = PumpNarrativeQueue();

		// Marks the dialog tween as started and finished, so portrait callbacks do not slide the
		// narrative panel and hero text is not held back.
		if( !StartedHeroDialogTween )
		{
			StartedHeroDialogTween = true;
			FinishedHeroDialogTween = true;
		}
		
		if( isBlocking )
		{
			// Game-rule and describe elements destroy or gray out portraits, so after a 0.05
			// second delay the open is completed directly and the base open animation is skipped.
			if( null != element && (element.Type == QuestNarrationElement.NarrationType.GameRuleNarrative || element.Type == QuestNarrationElement.NarrationType.DescribeNarrative) )
			{
				// Give the heros a tiny bit of time to animate out 
				ServiceLocator.CoroutineEngine.SetTimeout( 0.05f, OnOpenAnimComplete );
				return;
			}
			base.PlayOpenAnim();
		}
		else
		{
			// Portraits already on screen from an earlier popup mean the open animation is skipped
			// and the popup is treated as open at once.
			OnOpenAnimComplete();
		}
	}

	public override void OnOpenAnimComplete()
	{
		base.OnOpenAnimComplete();
	}

	/// <summary>
	/// Moves on to the next element; callers include OnClick, OnSkipClick, ChooseOption and the
	/// trait flyup's tween delegate.
	/// </summary>
	public void StepNarrativeQueue()
	{
		// Clears the text only when another element follows; with one element left the pump below
		// closes the popup instead.
		if( NarrationElements.Count > 1 )
		{
			BodyText.text = string.Empty;
		}
			
		// Steps the active conversation before removing the head, keeping the conversation's
		// position in step with this queue.
		if ( null != ServiceLocator.UIManager.CurrentConversation )
		{
			ServiceLocator.UIManager.CurrentConversation.Step();
		}
					
		NarrationElements.RemoveAt(0);

		// Hides every decision widget from the previous element; DisplayDecisionPoints turns on
		// only the ones the new element needs.
		for (int i = 0; i < DecisionOptionButtons.Length; i++)
		{
			DecisionOptionButtons[i].gameObject.SetActive(false);
		}

		for (int i = 0; i < SpecialDecisionOptionButtons.Length; i++)
		{
			SpecialDecisionOptionButtons[i].gameObject.SetActive(false);
		}	

		for (int i = 0; i < DecisionOptionLabels.Length; i++)
		{
			DecisionOptionLabels[i].gameObject.SetActive(false);
		}
		
		// Undoes DisplayIconNarrative's layout: removes the icon and puts the body label back to
		// its full width and position.
		IconRoot.DestroyAllChildren();
		IconText.text = string.Empty;
		BodyText.gameObject.transform.setLocalX( -277f );
		BodyText.SetDimensions( 541, 112 );

		PumpNarrativeQueue();
		// The new text is set by StartTyping, not by the pump, so pumping and typing must run in
		// this order.
		StartTyping(this);
	}

	/// <summary>
	/// Shows the head element without removing it, or closes the popup and returns null when the
	/// queue is empty.
	/// </summary>
	public QuestNarrationElement PumpNarrativeQueue()
	{
		if (NarrationElements.Count == 0)
		{
			Close();
			return null;
		}

		QuestNarrationElement qne = NarrationElements[0];
		// Display runs before the title check below, so a non-empty TitleKey overrides the speaker
		// name DisplayHeroNarrative writes into the title.
		switch (qne.Type)
		{
			case QuestNarrationElement.NarrationType.GameRuleNarrative:
				DisplayGameRuleNarrative (qne);
				break;
			case QuestNarrationElement.NarrationType.DescribeNarrative:
				DisplayDescribeNarrative (qne);
				break;
			case QuestNarrationElement.NarrationType.ItemNarrative:
				DisplayIconNarrative (qne);
				break;
			case QuestNarrationElement.NarrationType.HeroNarrative:
				DisplayHeroNarrative (qne);
				break;
		}
		
		
		
		JB.NarrativeDisplayMilestone( qne.BodyKey );

		if(!String.IsNullOrEmpty(qne.TitleKey))
		{
			TitleText.text = JB.Loc( qne.TitleKey );
		}
		
		// A missing button key falls back to the shared button_label_next label.
		if(!String.IsNullOrEmpty(qne.ButtonTextKey))
		{
			NextButtonLabel.text = JB.Loc( qne.ButtonTextKey );
		}
		else
		{
			NextButtonLabel.text = JB.Loc( "button_label_next" );
		}
		
		// The timer is hidden for every new element; onCompleteTypewriter starts it again only for
		// timed decisions.
		TimerRoot.SetActive(false);
		
		// With decisions, DecisionRoot and NextButton are left as they were until
		// DisplayDecisionPoints switches them once typing ends.
		if (qne.DecisionOptions == null)
		{
			DecisionRoot.SetActive (false);
			NextButton.SetActive (true);
		}
		
		// Skip is hidden for unskippable or decision elements, since OnSkipClick must not jump
		// past a choice.
		if (qne.PreventSkip || qne.DecisionOptions != null)
		{
			SkipButton.gameObject.SetActive (false);
		}
		else
		{
			SkipButton.gameObject.SetActive (true);
			if( null != HeroPortraitRight )
			{
				// Raises the skip button just above the right portrait panel so it is not covered
				// by it.
				SkipButton.gameObject.GetComponent<UISprite>().depth = HeroPortraitRight.gameObject.GetComponent<UIPanel>().depth + 1; // You can skip over y'all.
			}
		}
		
		return qne;
	}
	
	/// <summary>
	/// Builds a hero speech element from its arguments and optional trigger params, then appends it
	/// or inserts it at injectAt.
	/// </summary>
	public void QueueHero(string etId, string titleText, string buttonText, string actorId, string bodyText, DecisionOption[] options, double duration, bool soloNarrator, bool preventSkip, bool leftSided, TriggerData data, int injectAt = -1)
	{
		ETID = etId;
		QuestNarrationElement qne = new QuestNarrationElement();

		if( null != data )
		{
			Dictionary< string, object > triggerParams = data.Params;
			if( null != triggerParams )
			{
				qne.SoundAsset = triggerParams.SafeGetString( "OpenSound" );
				string style = triggerParams.SafeGetString( "TreatmentStyle" );
				// Only the exact style string villian marks the element as a villain line; a
				// missing or other style uses the normal dialog frame.
				if( style != null && style == "villian" )
				{
					qne.IsVillian = true;
				}
				else
				{
					qne.IsVillian = false;
				}

				// Shake settings fall back to 20 and 0.5 when the params leave them out; they are
				// used only when CameraShake is true.
				qne.ShakeCamera = triggerParams.SafeGetBool( "CameraShake", false );
				qne.ShakeCameraAmount = triggerParams.SafeGetDouble( "ShakeCameraAmount", 20.0 );
				qne.ShakeCameraTime = triggerParams.SafeGetDouble( "ShakeCameraTime", 0.5 );

				qne.Emotion = triggerParams.SafeGetString( "Emotion" );
			}
		}

		qne.Actor = actorId;
		qne.FacesLeft = leftSided;
		qne.BodyKey = bodyText;
		qne.SoloNarrator = soloNarrator;
		qne.PreventSkip = preventSkip;
		// An empty options array is stored as null, because the rest of the class treats a null
		// DecisionOptions as having no decisions.
		if(options != null && options.Length > 0)
		{
			qne.DecisionOptions = options;
		}
		qne.Duration = duration;
		qne.Type = QuestNarrationElement.NarrationType.HeroNarrative;
		qne.TitleKey = titleText;
		qne.ButtonTextKey = buttonText;
		
		// injectAt -1 appends; any other value must be a valid List.Insert index, and index 0 puts
		// the element ahead of the one on screen.
		if (injectAt == -1)
		{
			NarrationElements.Add(qne);
		} 
		else 
		{
			NarrationElements.Insert(injectAt, qne);
		}
	}
	
	/// <summary>
	/// Shows a spoken line: frame, shake and sound, the speaker's name and gendered text key, then
	/// the portrait on the element's side.
	/// </summary>
	public void DisplayHeroNarrative(QuestNarrationElement qne)
	{
		//VILLAINS
		if (qne.IsVillian)
		{
			VillianSprite.SetActive( true );
			DialogSprite.SetActive( false );
		}
		else
		{
			VillianSprite.SetActive( false );
			DialogSprite.SetActive( true );
		}
		if( qne.ShakeCamera )
		{
			MapScene currentScene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
			if( null != currentScene )
			{
				currentScene.ShakeCamera( ( float )qne.ShakeCameraAmount, ( float )qne.ShakeCameraTime );
			}
		}
		
		if (!String.IsNullOrEmpty(qne.SoundAsset))
		{
			ServiceLocator.SoundManager.PlayClip( qne.SoundAsset );
		}
		NonDialogSprite.SetActive( false );
		NarrativeRoot.SetActive(true);

		// Actor is first looked up as an entity template; if none exists it is resolved as a hero
		// through ParseHero.
		GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName( qne.Actor, true );
		EntityPersistentData entityData = null;
		StatisticsComponent statScomp = null;
		if (null != et)
		{
			statScomp = et.GetComponent<StatisticsComponent>();
		}
		else
		{
			entityData = ParseHero( qne.Actor );
		}

		// Heroes use their own name label and their template for the gender lookup; template
		// speakers get a localized name from the Quests table.
		if( et == null && entityData != null )
		{
			TitleText.text = entityData.GetNameLabel();
			et = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityData.EntityTemplateId, false);
		}
		else if( null != et )
		{
			TitleText.text = JB.Loc( qne.Actor, "Quests" );
		}

		if (null != et)
		{
			// The suffix is added to the element's own BodyKey, so TypewriterText and
			// onCompleteTypewriter later localize the suffixed key; any Sex value other than Male
			// gives _f.
			if (et.GetComponent<StatisticsComponent>().Sex == "Male")
			{
				qne.BodyKey += "_m";
			}
			else
			{
				qne.BodyKey += "_f";
			}
			
			if(!string.IsNullOrEmpty(qne.Emotion))
			{
				CharacterAudioComponent cac = et.GetComponent<CharacterAudioComponent>();
				if(cac != null)
				{
					cac.PlayEmotion(qne.Emotion);
				}
			}
		}
		else
		{
			GameLog.warn( "Expected Narrator ET!! " + qne.Actor );
		}

		//decid which side and animate 
		
		bool hasLeftHero = ( null != HeroPortraitLeft );
		bool hasRightHero = ( null != HeroPortraitRight );
		
		// On the speaking side a different speaker's portrait is destroyed and a matching one is
		// brought back to color; the other side is grayed, or destroyed for a solo narrator.
		if( qne.FacesLeft )
		{
			if( qne.Actor != LeftSpeaker && hasLeftHero )
			{
				HeroPortraitLeftOut();
			}
			else if( hasLeftHero )
			{
				HeroPortraitLeft.DoColor();
			}
			
			if( hasRightHero && !qne.SoloNarrator )
			{
				HeroPortraitRight.PartialGrayscale();
			}
			else if( hasRightHero && qne.SoloNarrator )
			{
				HeroPortraitRightOut();
			}
		}
		
		if( !qne.FacesLeft )
		{
			if( qne.Actor != RightSpeaker && hasRightHero ) 
			{
				HeroPortraitRightOut();
			}
			else if( hasRightHero )
			{
				HeroPortraitRight.DoColor();
			}
			
			if( hasLeftHero && !qne.SoloNarrator )
			{
				HeroPortraitLeft.PartialGrayscale();
			}
			else if( hasLeftHero && qne.SoloNarrator )
			{
				HeroPortraitLeftOut();
			}
		}
			
		// When the same speaker already has a portrait on that side no new one is made; with no
		// portrait, or after the destroy above, the code goes on to create one.
		if( qne.FacesLeft && qne.Actor == LeftSpeaker && hasLeftHero || ( !qne.FacesLeft && qne.Actor == RightSpeaker && hasRightHero ) )
		{
			//same hero is already open.
			return;
		}

		if( qne.FacesLeft )
		{
			LeftSpeaker = qne.Actor;
		}
		else
		{
			RightSpeaker = qne.Actor;
		}

		// CreateHeroPortrait returns early for a null Actor, so an element with no actor only
		// changes the speaker name for its side.
		CreateHeroPortrait(  qne.Actor, qne.FacesLeft );
	}

	/// <summary>
	/// Builds an item narration element holding the resource id and quantity shown beside the text;
	/// insertion follows the same injectAt rule as QueueHero.
	/// </summary>
	public void QueueIcon(string itemId, double quantity, string titleText, string buttonText, string actorId, string bodyText, bool soloNarrator, bool preventSkip, bool leftSided, TriggerData data, int injectAt = -1)
	{
		QuestNarrationElement qne = new QuestNarrationElement();
		qne.Resource = itemId;
		qne.Quantity = quantity;
		qne.Actor = actorId;
		qne.FacesLeft = leftSided;
		qne.BodyKey = bodyText;
		qne.SoloNarrator = soloNarrator;
		qne.PreventSkip = preventSkip;
		qne.TitleKey = titleText;
		qne.ButtonTextKey = buttonText;
		qne.Type = QuestNarrationElement.NarrationType.ItemNarrative;
		
		if (injectAt == -1)
		{
			NarrationElements.Add(qne);
		} 
		else 
		{
			NarrationElements.Insert(injectAt, qne);
		}
	}
	
	/// <summary>
	/// Shows an item icon with its quantity, grants the item, and runs the hero display as well
	/// when an actor is set.
	/// </summary>
	public void DisplayIconNarrative(QuestNarrationElement qne)
	{
		//VILLAINS
		if (qne.IsVillian)
		{
			VillianSprite.SetActive( true );
			DialogSprite.SetActive( false );
		}
		else
		{
			VillianSprite.SetActive( false );
			DialogSprite.SetActive( true );
		}
		
		NonDialogSprite.SetActive( false );
		NarrativeRoot.SetActive(true);

		GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName( qne.Resource, false );
		// An unknown resource template logs a warning and stops here, so no icon, grant or sound
		// happens for it.
		if( null == et )
		{
			GameLog.warn( "BAD ET: " + qne.Resource );
			return;
		}
		
		// Get Icon
		ServiceLocator.ResourceCache.Create( et.GetComponent<AssetComponent>().FramedIcon, IconRoot, ( go ) => {
			if( null != go )
			{
				if( NarrationElements.Count > 0 && qne != NarrationElements[ 0 ] )
				{
					UnityEngine.Object.Destroy( go );
					return;
				}

				IconRoot.gameObject.AddChild( go );
				
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
				go.GetComponent< UIWidget >().depth = 3;
			}
		}, false );
		
		// Narrows and shifts the body label to make room for the icon; StepNarrativeQueue restores
		// the normal layout.
		BodyText.gameObject.transform.setLocalX( -155f );
		BodyText.SetDimensions( 425, 95 );
		// The quantity is formatted with group separators and no decimals, for example 1500
		// becomes 1,500, after the fixed prefix.
		IconText.text = "<" + qne.Quantity.ToString( "N0" );

		if(!String.IsNullOrEmpty( qne.Actor ))
		{
			// DisplayHeroNarrative sets the frame sprites again and appends the gender suffix to
			// BodyKey for the actor.
			DisplayHeroNarrative(qne);	   
		}

		// so this narrative will apply a 'grant' but only for 'confirm' purposes.  It will never trigger a visual up until NarrativeClosed
		// because it contains no 'onOpen' or 'onClose' triggers.
		Grant gr = new Grant();
		gr.GrantType = "ResourceGrant";
		gr.EntityTemplateId = qne.Resource;
		gr.Value = qne.Quantity;
		ServiceLocator.Rewards.DoGrant( gr, null);
		ServiceLocator.SoundManager.PlayClip( "HB Title_Up_Bonus Stinger v1" );
	}

	/// <summary>
	/// Builds a game-rule element with no actor; the etId becomes the trigger owner for any choice
	/// made on it.
	/// </summary>
	public void QueueBlank(string etId, string titleText, string buttonText, string bodyText, DecisionOption[] options, double duration, bool preventSkip, TriggerData data, int injectAt = -1)
	{
		ETID = etId;
		QuestNarrationElement qne = new QuestNarrationElement();
		qne.BodyKey = bodyText;
		qne.TitleKey = titleText;
		qne.ButtonTextKey = buttonText;
		if(options != null && options.Length > 0)
		{
			qne.DecisionOptions = options;
		}
		qne.Duration = duration;
		qne.PreventSkip = preventSkip;
		qne.Type = QuestNarrationElement.NarrationType.GameRuleNarrative;
		
		if (injectAt == -1)
		{
			NarrationElements.Add(qne);
		} 
		else 
		{
			NarrationElements.Insert(injectAt, qne);
		}
	}
	
	/// <summary>
	/// Shows a plain rule message: both portraits are destroyed and the non-dialog frame is used.
	/// </summary>
	public void DisplayGameRuleNarrative(QuestNarrationElement qne)
	{
		VillianSprite.SetActive( false );
		DialogSprite.SetActive( false );
		NonDialogSprite.SetActive( true );
		NarrativeRoot.SetActive(true);

		if( null != HeroPortraitLeft )
		{
			HeroPortraitLeftOut();
		}
		
		if( null != HeroPortraitRight )
		{
			HeroPortraitRightOut();
		}
		
		if(!String.IsNullOrEmpty(qne.TitleKey))
		{
			TitleText.text = JB.Loc( qne.TitleKey );
		}
		else
		{
			TitleText.text = string.Empty;
		}
		
		// The text is cleared and parsed here, but StartTyping writes the label again from
		// TypewriterText.
		if(qne.BodyKey != null)
		{
			BodyText.text = string.Empty;
			parseForTypeWriter(this, ServiceLocator.QuestManager.ApplyMacros(JB.Loc(qne.BodyKey)));
		}
	}

	/// <summary>
	/// Builds a describe element; it is the same as QueueBlank except for its type, which keeps
	/// portraits on screen.
	/// </summary>
	public void QueueDescribe(string etId, string titleText, string buttonText, string bodyText, DecisionOption[] options, double duration, bool preventSkip, TriggerData data, int injectAt = -1)
	{		
		ETID = etId;
		QuestNarrationElement qne = new QuestNarrationElement();
		qne.BodyKey = bodyText;
		qne.TitleKey = titleText;
		qne.ButtonTextKey = buttonText;
		if(options != null && options.Length > 0)
		{
			qne.DecisionOptions = options;
		}
		qne.Duration = duration;
		qne.PreventSkip = preventSkip;
		qne.Type = QuestNarrationElement.NarrationType.DescribeNarrative;
		
		if (injectAt == -1)
		{
			NarrationElements.Add(qne);
		} 
		else
		{
			NarrationElements.Insert(injectAt, qne);
		}
	}
	
	/// <summary>
	/// Like the game-rule display, but portraits are grayed instead of destroyed, so a later hero
	/// line can bring them back.
	/// </summary>
	public void DisplayDescribeNarrative(QuestNarrationElement qne)
	{
		VillianSprite.SetActive( false );
		DialogSprite.SetActive( false );
		NonDialogSprite.SetActive( true );
		NarrativeRoot.SetActive(true);

		if( null != HeroPortraitLeft )
		{
			HeroPortraitLeft.PartialGrayscale();
		}
		
		if( null != HeroPortraitRight )
		{
			HeroPortraitRight.PartialGrayscale();
		}
		
		if(!String.IsNullOrEmpty(qne.TitleKey))
		{
			TitleText.text = JB.Loc( qne.TitleKey );
		}
		else
		{
			TitleText.text = string.Empty;
		}
		
		if(qne.BodyKey != null)
		{
			BodyText.text = string.Empty;
			parseForTypeWriter(this, ServiceLocator.QuestManager.ApplyMacros(JB.Loc(qne.BodyKey)));
		}
		
	}
	
	/// <summary>
	/// Shows one label and button pair for each decision option; every option index must exist in
	/// the label and both button arrays.
	/// </summary>
	public void DisplayDecisionPoints(QuestNarrationElement qne)
	{
		DecisionRoot.SetActive(true);
		NextButton.SetActive(false);

		// Draws the decision panel one above the portrait base depth so the choices stay on top.
		DecisionRoot.GetComponent< UIPanel >().depth = HERO_PORTRAIT_DEPTH + 1; 
		for (int i = 0; i < qne.DecisionOptions.Length; i++)
		{
			// The speaker's sex is resolved from the template, or from the hero's template through
			// ParseHero, and an unresolved sex is left empty.
			GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName( qne.Actor, true );
			EntityPersistentData entityData = null;
			StatisticsComponent statScomp = null;
			string sex = string.Empty;
			
			if (null != et)
			{
				statScomp = et.GetComponent<StatisticsComponent>();
				if( null != statScomp && !string.IsNullOrEmpty( statScomp.Sex ) )
				{
					sex = statScomp.Sex;
				}
			}
			else
			{
				entityData = ParseHero( qne.Actor );
			}

			if( et == null && entityData != null )
			{
				et = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityData.EntityTemplateId, false);
				statScomp = ( null != et ) ? et.GetComponent<StatisticsComponent>() : null;
				if( null != statScomp && !string.IsNullOrEmpty( statScomp.Sex ) )
				{
					sex = statScomp.Sex;
				}
			}

			// Only Male gives the _m key; an empty or other sex gives _f, the same rule
			// DisplayHeroNarrative uses for body text.
			if (sex == "Male")
			{
				DecisionOptionLabels[i].text = ServiceLocator.QuestManager.ApplyMacros(JB.Loc(qne.DecisionOptions[i].Text + "_m"));
			}
			else
			{
				DecisionOptionLabels[i].text = ServiceLocator.QuestManager.ApplyMacros(JB.Loc(qne.DecisionOptions[i].Text + "_f"));
			}
			
			DecisionOptionLabels[i].gameObject.SetActive(true);
			
			// Options without requirements use the normal button; the rest use the special button,
			// enabled only when their requirements pass for this quest.
			if (qne.DecisionOptions[i].Requirements == null || qne.DecisionOptions[i].Requirements.Requirements == null || qne.DecisionOptions[i].Requirements.Requirements.Length == 0)
			{
				DecisionOptionButtons[i].gameObject.SetActive(true);
			}
			else
			{
				Dictionary<string,object> requirements = new Dictionary<string, object>();
				if( null != questData )
				{
					requirements["questData"] = questData;
				}
				SpecialDecisionOptionButtons[i].gameObject.SetActive(true);
				SpecialDecisionOptionButtons[i].isEnabled = qne.DecisionOptions[i].Requirements.CheckRequirements(requirements);
			}
		}
	}

	/// <summary>
	/// Loads a portrait prefab under the UI root, places it on one side and stores it in the static
	/// field for that side.
	/// </summary>
	public static void InitHeroPortrait( bool left )
	{
		GameObject heroInstance = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "QuestNarrationHeroPortrait");
		ServiceLocator.UIManager.UIRoot.AddChild( heroInstance );
		// Horizontal position is 15 or 85 percent of the active width at height 135; for example,
		// at width 1000 the left portrait starts at x 150.
		heroInstance.transform.localPosition = left? new Vector3( ServiceLocator.UIManager.ActiveWidth * 0.15F, 135, 0 ): new Vector3( ServiceLocator.UIManager.ActiveWidth * 0.85F, 135, 0 );
		heroInstance.transform.localScale = left? Vector3.one: new Vector3( -1, 1, 1 );
		heroInstance.GetComponent<UIPanel>().depth = HERO_PORTRAIT_DEPTH;

		if( left )
		{
			if( null != HeroPortraitLeft )
			{
				// While the previous portrait object still counts as non-null, the new panel is
				// drawn one depth above it.
				heroInstance.GetComponent<UIPanel>().depth = HeroPortraitLeft.gameObject.GetComponent<UIPanel>().depth + 1;
			}
			HeroPortraitLeft = heroInstance.GetComponent<HeroPortrait>();
			// This scale replaces the one set above and grows with screen height: height 960 gives
			// 1.5, and the right side uses a negative x to mirror the portrait.
			heroInstance.transform.localScale = new Vector3( ServiceLocator.UIManager.ActiveHeight / 640F, ServiceLocator.UIManager.ActiveHeight / 640F );
		}
		else
		{
			if( null != HeroPortraitRight )
			{
				heroInstance.GetComponent<UIPanel>().depth = HeroPortraitRight.gameObject.GetComponent<UIPanel>().depth + 1;
			}
			HeroPortraitRight = heroInstance.GetComponent<HeroPortrait>();
			heroInstance.transform.localScale = new Vector3( ServiceLocator.UIManager.ActiveHeight / -640F, ServiceLocator.UIManager.ActiveHeight / 640F );
		}
	}
	
	
	/// <summary>
	/// Creates and initializes a portrait for the actor; the side's In method runs later as the
	/// portrait's load callback.
	/// </summary>
	public void CreateHeroPortrait( string actorId, bool left )
	{
		if( null == actorId )
		{
			return;
		}
		
		InitHeroPortrait( left );

		if( left )
		{
			HeroPortraitLeft.OnLoadedCallback = HeroPortraitLeftIn;
		}
		else
		{
			HeroPortraitRight.OnLoadedCallback = HeroPortraitRightIn;
		}
	
		EntityPersistentData entityData = null;
		StatisticsComponent statScomp = null;
		GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName( actorId, true );
		if (null != et)
		{
			statScomp = et.GetComponent<StatisticsComponent>();
		}
		else
		{
			entityData = ParseHero( actorId );
		}

		// For a hero the stats come from the hero's template; that template is expected to exist,
		// since GetComponent is called on the result without a check.
		if( null != entityData )
		{
			statScomp = ServiceLocator.EntityTemplates.getEntityTemplateByName( entityData.EntityTemplateId, false ).GetComponent<StatisticsComponent>();
		}

		// Heroes initialize from their persistent data; template actors from their statistics
		// component, which may be null when neither lookup matched.
		if( null != entityData )
		{
			if( left )
			{
				HeroPortraitLeft.Init( entityData );
			}
			else
			{
				HeroPortraitRight.Init( entityData );
			}
		}
		else
		{
			if( left )
			{
				HeroPortraitLeft.InitWithStatsComp( statScomp );
			}
			else
			{
				HeroPortraitRight.InitWithStatsComp( statScomp );
			}
		}
	}

	/// <summary>
	/// Resolves an actor id to a player hero: QuestTask_N picks the quest's Nth hero,
	/// CombatLeader_N the Nth PvP leader, and other ids go to the player's own parser.
	/// </summary>
	protected EntityPersistentData ParseHero( string id )
	{
		// QuestTask_ ids resolve only when quest data exists; without it they fall through to the
		// checks below.
		if( null != questData && id.Contains( "QuestTask_" ) )
		{
			string et = questData.Quest.QuestHeroes[ 0 ];
			// The text left after removing the prefix must parse as an integer; an index past the
			// end uses entry 0, so QuestTask_2 with two heroes gives the first hero.
			int hIndex = int.Parse( id.Replace( "QuestTask_", string.Empty ) );
			if( hIndex < questData.Quest.QuestHeroes.Count )
			{
				et = questData.Quest.QuestHeroes[ hIndex ];
			}
			return GameState.Player.Heroes[ et ];
		}

		if( id.Contains( "CombatLeader_" ) )
		{
			string et = ServiceLocator.PvpManager.LeaderIds[ 0 ];
			int hIndex = int.Parse( id.Replace( "CombatLeader_", string.Empty ) );
			if( hIndex < ServiceLocator.PvpManager.LeaderIds.Count )
			{
				et = ServiceLocator.PvpManager.LeaderIds[ hIndex ];
			}
			return GameState.Player.Heroes[ et ];
		}

		return GameState.Player.ParseHero(id);
	}
	
	/// <summary>
	/// Load callback for the left portrait: fades it in from transparent and slides it to 25
	/// percent of the width, then sends FinishedPortraitTween.
	/// </summary>
	protected void HeroPortraitLeftIn()
	{	
		if( null == HeroPortraitLeft )
		{
			return;
		}
		
		// Slides the narrative panel in from 10 percent of the width to the left, only when no
		// dialog tween has started.
		if( !StartedHeroDialogTween )
		{
			NarrativeRoot.transform.localPosition = new Vector3( ServiceLocator.UIManager.ActiveWidth * -0.1F, 30, 0 );
			NarrativeRoot.SetActive( true );
			TweenUtil.FadeIn( NarrativeRoot.gameObject, 0.25F, 0 );
			TweenUtil.Move( NarrativeRoot.gameObject, new Vector3( 0, 30, 0 ), 0.25F );
			StartedHeroDialogTween = true;
		}

		// Reads the head element, so it expects the queue to be non-empty when the portrait
		// finishes loading.
		if(NarrationElements[0].Actor != LeftSpeaker)
		{
			HeroPortraitLeft.PartialGrayscale();
		}
		
		// A TweenAlpha at value 0 hides the portrait before the fade, which starts after a 0.1
		// second delay and lasts 0.2 seconds.
		HeroPortraitLeft.gameObject.AddComponent<TweenAlpha>();
		HeroPortraitLeft.gameObject.GetComponent<TweenAlpha>().value = 0;
		TweenUtil.FadeIn( HeroPortraitLeft.gameObject, 0.2f, 0.1f );
		TweenUtil.Move( HeroPortraitLeft.gameObject, new Vector3( ServiceLocator.UIManager.ActiveWidth * 0.25F, 135.0f, 0.0f ), 0.25F, iTween.EaseType.linear, 0, gameObject, "FinishedPortraitTween" );
	}
	
	/// <summary>
	/// Destroys the left portrait's object; LeftSpeaker is not cleared here.
	/// </summary>
	protected void HeroPortraitLeftOut()
	{
		if( null == HeroPortraitLeft )
		{
			return;
		}
		
		Destroy( HeroPortraitLeft.gameObject );
	}
	
	/// <summary>
	/// Same as HeroPortraitLeftIn, mirrored: the panel enters from the right and the portrait
	/// settles at 75 percent of the width.
	/// </summary>
	protected void HeroPortraitRightIn()
	{
		if( null == HeroPortraitRight )
		{
			return;
		}
		
		if( !StartedHeroDialogTween )
		{
			NarrativeRoot.transform.localPosition = new Vector3( ServiceLocator.UIManager.ActiveWidth * 0.1F, 30, 0 );
			NarrativeRoot.SetActive( true );
			TweenUtil.FadeIn( NarrativeRoot.gameObject, 0.25F, 0 );
			TweenUtil.Move( NarrativeRoot.gameObject, new Vector3( 0, 30, 0 ), 0.25F );
			StartedHeroDialogTween = true;
		}


		if(NarrationElements[0].Actor != RightSpeaker)
		{
			HeroPortraitRight.PartialGrayscale();
		}
		
		HeroPortraitRight.gameObject.AddComponent<TweenAlpha>();
		HeroPortraitRight.gameObject.GetComponent<TweenAlpha>().value = 0;
		TweenUtil.FadeIn( HeroPortraitRight.gameObject, 0.2f, 0.1f );
		TweenUtil.Move( HeroPortraitRight.gameObject, new Vector3( ServiceLocator.UIManager.ActiveWidth * 0.75F, 135.0f, 0.0f ), 0.25F, iTween.EaseType.linear, 0, gameObject, "FinishedPortraitTween" );
	}
	
	protected void HeroPortraitRightOut()
	{
		if( null == HeroPortraitRight )
		{
			return;
		}
		
		Destroy( HeroPortraitRight.gameObject );
	}
	
	/// <summary>
	/// Called by name as the iTween oncomplete message of the portrait move, letting held hero text
	/// start typing.
	/// </summary>
	protected void FinishedPortraitTween()
	{
		FinishedHeroDialogTween = true;
	}

	/// <summary>
	/// Button handlers for the three decision slots; each passes its slot index.
	/// </summary>
	public void OnChoice0()
	{
		ChooseOption(0);
	}
	
	public void OnChoice1()
	{
		ChooseOption(1);
	}
	
	public void OnChoice2()
	{
		ChooseOption(2);
	}
	
	/// <summary>
	/// Applies a choice on the head element: requirement failure shows an error flyup, otherwise
	/// triggers, transaction and pending-grant cleanup run before the queue moves on.
	/// </summary>
	public void ChooseOption(int option)
	{
		QuestNarrationElement qne = NarrationElements[0];
		Dictionary<string,object> requirements = new Dictionary<string, object>();
		string entityId = null;
		
		if( null != questData )
		{
			requirements["questData"] = questData;
			entityId = questData.EntityId;
		}
		
		// The last HeroTraitRequirement found names the missing trait; without one, only a debug
		// message is logged and nothing visible happens.
		if (qne.DecisionOptions[option].Requirements != null && !qne.DecisionOptions[option].Requirements.CheckRequirements(requirements)){
			string flyupString = string.Empty;
			foreach (Requirement req in qne.DecisionOptions[option].Requirements.Requirements){
				if (req.Type == "HeroTraitRequirement"){
					flyupString = req.StringValue;
				}
			}
			if (flyupString == string.Empty){
				GameLog.debug("Problem with traits");
				return;
			}
			ServiceLocator.UIManager.ShowFlyupText(JB.LocWithParams("error_trait_required", Hash.Create("trait", JB.Loc(flyupString, "Traits"))), FlyupTextBehavior.ERROR, "FlyupText", 0);
			return;
		}
		
		// Stops the countdown by its iTween name and hides the bar, so the default-choice
		// animation cannot fire after a choice.
		iTween.StopByName("CountdownTimer");
		TimerBar.enabled = false;
		
		Dictionary<string,object> triggerParams = new Dictionary<string,object>();
		// Passes the option id and slot index to the option's triggers, under the element's ETID.
		triggerParams["DecisionId"] = qne.DecisionOptions[option].ID;
		triggerParams["Choice"] = option;
		ServiceLocator.TriggerManager.TriggerNarrativeAction( ETID, qne.DecisionOptions[option].Triggers, triggerParams, true );

		// Heroes for the transaction come from the quest when there is one; otherwise an empty
		// list is sent.
		List<string> heroIds = new List<string>();
		if( null != questData )
		{
			if( null != questData.Quest.QuestHeroes  )
			{
				heroIds = questData.Quest.QuestHeroes;
			}
		}

		ServiceLocator.SoundManager.ButtonClick();
		DecisionPointTransaction dpt = new DecisionPointTransaction( qne.DecisionOptions[option].ID, option, heroIds );
		dpt.queue();
		
		// Cleanup
		GameState.Player.CleanupPendingGrants( qne.DecisionOptions[option].ID );
		
		// Options with requirements step later, from the trait flyup; plain options step now.
		if (NarrationElements[0].DecisionOptions[option].Requirements == null || NarrationElements[0].DecisionOptions[option].Requirements.Requirements == null || NarrationElements[0].DecisionOptions[option].Requirements.Requirements.Length == 0)
		{
			StepNarrativeQueue();
		}	
		else
		{
			ShowTraitFlyup (option);
		}
	}

	/// <summary>
	/// Attaches a flyup naming the required trait to the chosen special button; the flyup's
	/// position tween calls StepNarrativeQueue when it finishes.
	/// </summary>
	protected void ShowTraitFlyup(int option)
	{
		QuestNarrationElement qne = NarrationElements[0];
	
		TraitsFlyup = ServiceLocator.ResourceCache.FetchPrefabFromDisk("TraitsFlyup");
		EventDelegate traitFlyupDelegate = new EventDelegate();
		traitFlyupDelegate.target = this;
		traitFlyupDelegate.methodName = "StepNarrativeQueue";
		TraitsFlyup.GetComponent<TweenPosition>().AddOnFinished(traitFlyupDelegate);
		
		string flyupString = string.Empty;
		if( null != qne.DecisionOptions[option].Requirements )
		{
			foreach (Requirement req in qne.DecisionOptions[option].Requirements.Requirements){
				if (req.Type == "HeroTraitRequirement"){
					flyupString = req.StringValue;
				}
			}
		}
		// No trait requirement means there is nothing to show, so the flyup is destroyed and the
		// queue steps at once.
		if( flyupString == string.Empty ) 	
		{
			GameLog.warn ("Problem with traits");
			Destroy( TraitsFlyup );
			StepNarrativeQueue();
			return;
		}
		
		SpecialDecisionOptionButtons[option].gameObject.AddChild(TraitsFlyup);
		TraitsFlyup.transform.localScale = Vector3.one;
		TraitsFlyup.GetComponentInChildren< UILabel >().text = JB.Loc ( flyupString, "Traits" );
	}
	
	/// <summary>
	/// Typing starts on open, while Init only clears the label.
	/// </summary>
	public override void OnOpen()
	{
		BodyText.text = string.Empty;
		StartTyping( this );
	}
	
	/// <summary>
	/// Runs the bar value from 1 to 0 over the element's Duration in seconds, by the iTween name
	/// ChooseOption stops.
	/// </summary>
	public void StartCountdown()
	{
		TimerRoot.SetActive(true);
		TimerBar.enabled = true;
		iTween.ValueTo(gameObject, iTween.Hash(
			"name",         "CountdownTimer",
			"from",         1.0f,
			"to",           0.0f,
			"time",         NarrationElements[0].Duration,
			"onupdate",     "onUpdateCountdown",
			"oncomplete",   "onCompleteCountdown"
		));
	}
	
	/// <summary>
	/// The bar shrinks by scaling its x; below 0.4 the color shift starts once.
	/// </summary>
	public void onUpdateCountdown(float val)
	{
		if( val < 0.4 && !colorShifting )
		{
			ColorShift();
		}
		
		TimerBar.gameObject.transform.localScale = new Vector3( val, 1.0f, 1.0f );
	}
	
	/// <summary>
	/// On timeout the first option marked default, or slot 0 when none is, plays its scale tween on
	/// whichever of its buttons is active; this method does not make the choice.
	/// </summary>
	public void onCompleteCountdown()
	{
		QuestNarrationElement qne = NarrationElements[0];
		int defIdx = 0;
		for( int i = 0; i < qne.DecisionOptions.Length; i++ )
		{
			if( qne.DecisionOptions[ i ].isDefault )
			{
				defIdx = i;
				break;
			}
		}
		
		if( DecisionOptionButtons[defIdx].gameObject.activeSelf )
		{
			DecisionOptionButtons[defIdx].gameObject.GetComponent<TweenScale>().PlayForward();
		}
		else if( SpecialDecisionOptionButtons[defIdx].gameObject.activeSelf )
		{
			SpecialDecisionOptionButtons[defIdx].gameObject.GetComponent<TweenScale>().PlayForward();
		}
	}

	/// <summary>
	/// Blends the bar from its current color to a fixed color over a fifth of the duration; for
	/// example, a 10 second timer shifts over 2 seconds.
	/// </summary>
	public void ColorShift()
	{
		QuestNarrationElement qne = NarrationElements[0];
		colorShifting = true;
		iTween.ValueTo(gameObject, iTween.Hash(
			"from", TimerBar.color,
			"to", new Color( 0.9176471f, 0.345098f, 0f, 1.0f ),
			"time", qne.Duration * 0.2f,
			"onupdate", "onUpdateColor"));
	}

	public void onUpdateColor(Color color)
	{
		TimerBar.color = color;
	}

	/// <summary>
	/// When the finished conversation is followed by another, the static portraits are kept for the
	/// next popup; in every other case both are destroyed before cleanup.
	/// </summary>
	public override void PlayCloseAnim()
	{
		ConversationStateObject conversation = ServiceLocator.UIManager.CurrentConversation;
		if( null != conversation && conversation.IsComplete() )
		{
			ServiceLocator.UIManager.Conversations.Remove( conversation );
			ConversationStateObject nextConvo = ServiceLocator.UIManager.CurrentConversation;
			if( null != nextConvo )
			{
				GameLog.warn( "QDP CLEANUP - EXPECTING " + nextConvo.ETID + " next, finished " + conversation.ETID );
				Cleanup();
			}
			else
			{
				HeroPortraitLeftOut();
				HeroPortraitRightOut();
				Cleanup();
			}
		}
		else
		{
			HeroPortraitLeftOut();
			HeroPortraitRightOut();
			Cleanup();
		}
	}

	/// <summary>
	/// A tap during decisions only finishes the text and shows the options; without decisions it
	/// moves to the next element.
	/// </summary>
	public void OnClick()
	{
		if (isOpenAnimComplete && CanClick && NarrationElements.Count > 0)
		{
			ServiceLocator.SoundManager.ButtonClick();
			QuestNarrationElement qne = NarrationElements[0];
			if (qne.DecisionOptions == null)
			{
				StepNarrativeQueue();
			}
			else
			{
				onCompleteTypewriter();
			}
		}
	}

	/// <summary>
	/// Drops plain elements until the next one prevents skipping or has decisions; for example [A,
	/// B, C with choices] removes A in the loop, and the step then removes B and shows C.
	/// </summary>
	public void OnSkipClick()
	{
		if (isOpenAnimComplete && NarrationElements.Count > 0)
		{
			ServiceLocator.SoundManager.ButtonClick();
			StopTyping();
			
			while (NarrationElements.Count > 1)
			{
				QuestNarrationElement qne = NarrationElements[1];
				if (qne.PreventSkip || qne.DecisionOptions != null)
				{
					break;
				}
				else
				{
					// Each skipped element also steps the conversation, as StepNarrativeQueue
					// does, to keep them in step.
					if ( null != ServiceLocator.UIManager.CurrentConversation )
					{
						ServiceLocator.UIManager.CurrentConversation.Step();
					}
					NarrationElements.RemoveAt(0);
				}
			}
			StepNarrativeQueue();
		}
	}

	public override void Close()
	{
		// Refreshes the quest count before closing, since the narration can change which quests
		// are available.
		ServiceLocator.QuestManager.RecalculateNumberOfAvailableQuests();
		base.Close();
	}

	/// <summary>
	/// Empty override, so the base escape handling does not run for this popup.
	/// </summary>
	public override void HandleEscapeIntent()
	{

	}

	/// <summary>
	/// Writes the full text at once and fades it in over 0.5 seconds; taps are enabled after 0.25
	/// seconds by OnClickTimeout, or at the end of the fade.
	/// </summary>
	public override void StartTyping(ITypewriterInterface typerWriterInterface)
	{
		isTyping = true;
		CanClick = false;
		BodyText.text = TypewriterText;
		StartCoroutine("OnClickTimeout");
		TweenUtil.FadeIn(BodyText.gameObject, 0.5f, 0, onCompleteTypewriter);
	}

	/// <summary>
	/// Re-enables taps and cancels the pending timeout; the fade component is set fully opaque and
	/// removed so the text stays visible.
	/// </summary>
	public override void StopTyping()
	{
		isTyping = false;
		CanClick = true;
		// we do not want the nub to skip.
		StopCoroutine("OnClickTimeout");
		if(BodyText.gameObject.HasComponent<TweenAlpha>())
		{
			BodyText.gameObject.GetComponent<TweenAlpha>().value = 1;
			Destroy(BodyText.gameObject.GetComponent<TweenAlpha>());
		}
	}
	
	/// <summary>
	/// Ends typing after a short delay through onCompleteTypewriter, which also shows decisions
	/// early.
	/// </summary>
	protected IEnumerator OnClickTimeout()
	{
		yield return new WaitForSeconds(0.25f);
		onCompleteTypewriter();
	}
	
	/// <summary>
	/// Localized, macro-expanded and typewriter-parsed body of the head element, or empty when the
	/// queue is empty.
	/// </summary>
	public string TypewriterText
	{
		get
		{
			if( NarrationElements.Count > 0 )
			{
				return parseForTypeWriter( this, ServiceLocator.QuestManager.ApplyMacros( JB.Loc(NarrationElements[0].BodyKey)) );
			}
			
			return string.Empty;
		}
	}
	
	public UILabel TypewriterLabel
	{
		get
		{
			return BodyText;
		}
	}

	/// <summary>
	/// Typing updates stop once typing ends, and hero text waits until FinishedHeroDialogTween is
	/// true.
	/// </summary>
	public override void onUpdateTypewriter(float index) 
	{
		if( !isTyping )
		{
			StopTypeWriterClick();
		}
		else if( NarrationElements.Count == 0 )
		{
			return;
		}
		else if( QuestNarrationElement.NarrationType.HeroNarrative == NarrationElements[0].Type && ( !FinishedHeroDialogTween ) )
		{
			// Hold the text until the hero portrait has finished tweening in.
		}
		else
		{
			BodyText.text = getValidTypewriterString(this, TypewriterText, (int)index);
		}
	}
	
	/// <summary>
	/// Can run more than once per element (fade end, timeout, tap); the TimerRoot check keeps a
	/// second call from starting another countdown.
	/// </summary>
	public override void onCompleteTypewriter() 
	{
		StopTyping();
		
		if( NarrationElements.Count > 0 )
		{
			QuestNarrationElement qne = NarrationElements[0];
			BodyText.text = ServiceLocator.QuestManager.ApplyMacros(JB.Loc(qne.BodyKey));

			if(qne.DecisionOptions != null)
			{
				DisplayDecisionPoints(qne);
			
				// A countdown runs only for decisions with a positive Duration; zero or negative
				// means no time limit.
				if (qne.Duration > 0 && !TimerRoot.activeSelf)
				{
					StartCountdown();
				}
			}
			else
			{
				TimerBar.enabled = false;
			}
		}
	}
}
