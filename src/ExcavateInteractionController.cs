/*
 * Drives the tap-to-excavate flow for one obstacle fixture on the map. Init must run first: it
 * caches the map scene, the localized name and, unless read-only, adds a tk2dButton that sends
 * "OnClick" to this object. A click opens a one-button context menu plus two name headers. The
 * remove button checks the guildhall-level requirement and opens a confirmation popup wired back
 * to Excavate. Excavate rechecks every requirement, consumes the cost, queues a transaction, plays
 * an effect and then removes the fixture from the map. The menu and header fields double as "is
 * showing" flags: each show method builds only while its field is null, and each teardown nulls
 * it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ExcavateInteractionController : MonoBehaviour
{
	public string EntityId;
	public string EntityTemplateId;
	public GameObject Footprint;
	
	protected GameObject ContextButtonMenu;
	protected GameObject ContextHeaderLabel;
	protected GameObject HeaderLabel;
	/// <summary>
	/// Passed to the requirement check in OnRemoveClick so its counter requirement reads the
	/// "GuildhallLevel" counter.
	/// </summary>
	protected Dictionary<string, System.Object> levelCheckExtraData;
	
	protected tk2dButton button;
	protected MapScene map;
	protected string entityName;
	protected bool isOnlyInteractive;
	/// <summary>
	/// Set once excavation succeeds; from then on OnClick ignores every click until the object is
	/// destroyed.
	/// </summary>
	protected bool isExcavateStarted;
	
	protected bool isReadOnly;

	#region Lifecycle
	
	public void Init(EntityPersistentData data, GameObject footprint, bool isReadOnly)
	{
		EntityId = data.EntityId;
        this.isReadOnly = isReadOnly;
		
		EntityTemplateId = data.EntityTemplateId;
		
		map = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
		
		levelCheckExtraData = new Dictionary<string, object>();
		levelCheckExtraData["CounterName"] = "GuildhallLevel";
		
		entityName = JB.Loc(EntityTemplateId + "_title", "Buildings");
		
		Footprint = footprint;

        // Read-only fixtures get no button, so the button field stays null for them.
        if (!isReadOnly) {
            button = gameObject.AddComponent<tk2dButton>();
            button.targetObject = gameObject;
            button.messageName = "OnClick";
            button.viewCamera = ServiceLocator.GameboardCamera.GetComponent<Camera>();
            
            button.targetScale = 1f;
            button.pressedWaitTime = 0f;
            
            tk2dSprite spr = gameObject.GetComponent<tk2dSprite>();
            // All three button sprites use the sprite currently shown, so pressing changes no art
            // and only the scale tween runs.
            button.buttonDownSprite = spr.CurrentSprite.name;
            button.buttonPressedSprite = spr.CurrentSprite.name;
            button.buttonUpSprite = spr.CurrentSprite.name;
        }
	}
	#endregion
	
	#region Context Menu
	public void ShowContextMenu()
	{
		//Setup context buttons
		ContextButtonMenu = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuRoot");
		//set initial layer before parenting to avoid any physics issues.
		ContextButtonMenu.layer = GameConstants.HUD_LAYER;
		ServiceLocator.UIManager.AddHUDElement(ContextButtonMenu);
		// Centers the menu horizontally on the HUD, 50 units above its origin.
		ContextButtonMenu.transform.localPosition = new Vector3(ServiceLocator.UIManager.ActiveWidth/2, 50, 0);
		
		GameObject menuButton = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuButton");
		menuButton.GetComponent<ContextMenuButton>().Init(this, "OnRemoveClick", JB.Loc("context_menu_remove"), true);
		
		GameObject deleteIcon = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuIconDebris");
		menuButton.AddChild(deleteIcon);
		deleteIcon.GetComponent<UIWidget>().depth = 2;
		deleteIcon.transform.localPosition = new Vector3(0, 0, 0);
		deleteIcon.transform.localScale = Vector3.one;
		
		ContextButtonMenu.AddChild(menuButton.gameObject);
		// Starts invisible; the alpha tween below fades it in.
		menuButton.GetComponent<UISprite>().alpha = 0;
		menuButton.transform.localPosition = Vector3.zero;
		menuButton.transform.localScale = Vector3.one;
		
		// Adds 0.075 s to the prefab's tween delays, the same step DestroyContextMenuButtons uses
		// to stagger buttons.
		menuButton.GetComponent<TweenPosition>().delay += 0.075f;
		menuButton.GetComponent<TweenAlpha>().delay += 0.075f;
		
		// Make sure delete comes last
		menuButton.name = "0";
		
		// Reposition moves the button to its grid slot, but its tweens still hold the prefab's x
		// values. The lines below copy the grid's x into both tween endpoints so the button slides
		// only vertically into its slot.
		ContextButtonMenu.GetComponent<UIGrid>().Reposition();
		
		// HACK: Fix the grid repositioning
		Vector3 finalPos = menuButton.gameObject.transform.localPosition;
				Vector3 startingPos = menuButton.gameObject.GetComponent<TweenPosition>().from;
		menuButton.gameObject.GetComponent<TweenPosition>().from = new Vector3(finalPos.x, startingPos.y, startingPos.z);
		Vector3 toPos = menuButton.gameObject.GetComponent<TweenPosition>().to;
		menuButton.gameObject.GetComponent<TweenPosition>().to = new Vector3(finalPos.x, toPos.y, toPos.z);
		
		// Snaps the button to the tween's start point so the first frame does not flash at the
		// final position.
		menuButton.transform.localPosition = new Vector3(finalPos.x, startingPos.y, startingPos.z);
		
		// Tween it in
		menuButton.gameObject.GetComponent<TweenPosition>().PlayForward();
		menuButton.gameObject.GetComponent<TweenAlpha>().PlayForward();
		
		//Show game board header
		ShowGameBoardBuildingDescription();
		
		//Show hud header
		ShowHudBuildingDescription();
		
		SetSelected();
	}
	
	public void ShowHudBuildingDescription()
	{
		// Builds the label only once; a repeated call while the label exists does nothing.
		if (ContextHeaderLabel == null)
		{
			ContextHeaderLabel = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuHeader");
			//set initial layer before parenting to avoid any physics issues.
			ContextHeaderLabel.layer = GameConstants.HUD_LAYER;
			ContextHeaderLabel.GetComponent<UILabel>().fontSize = 22;
			ContextHeaderLabel.GetComponent<UILabel>().text = entityName;
			ServiceLocator.UIManager.AddHUDElement(ContextHeaderLabel);
			ContextHeaderLabel.transform.localPosition = new Vector3(ServiceLocator.UIManager.ActiveWidth / 2, 15, 0);
			TweenUtil.FadeIn(ContextHeaderLabel, 0.25f);
		}
	}
	
	public void DestroyHudBuildingDescription()
	{
		if (ContextHeaderLabel != null)
		{
			TweenUtil.FadeOut(ContextHeaderLabel, 0.25f);
			// Destruction is delayed by the 0.25 s fade time so the fade-out can finish. The field
			// is cleared right away, so a new label can be created while the old one is still
			// fading.
			GameObject.Destroy(ContextHeaderLabel, 0.25f);
		}
		ContextHeaderLabel = null;
	}
	
	public void ShowGameBoardBuildingDescription()
	{
		if (HeaderLabel == null)
		{
			HeaderLabel = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuBuildingHeader");
			AddGameboardUI(HeaderLabel);
			// Places the label half the sprite's rendered height plus 40 units above the fixture's
			// center, with z -4000 so it draws in front of the board.
			HeaderLabel.transform.position = transform.position + new Vector3(0, gameObject.GetComponent<Renderer>().bounds.size.y/2 + 40, -4000f);
			HeaderLabel.GetComponent<UILabel>().text = entityName;
			TweenUtil.FadeIn(HeaderLabel, 0.25f);
		}
	}
	
	public void AddGameboardUI(GameObject go)
	{
		//should go in the UIGameboardCamera, but doesn't render there 
		//since it allows raycasting through it when added there.
		//It IS raycast-blocking here.
		ServiceLocator.GameboardUIRoot.AddChild(go);
		//bump depth back up
		UIWidget[] widgets = go.GetComponents<UIWidget>();
		foreach (UIWidget uiw in widgets)
		{
			uiw.depth = 4000;
		}
	}
	#endregion
	
	#region Interaction State Logic
	public void OnClick()
	{
        if (isReadOnly) {
            return;
        }
		// Clicks do nothing during building or hero placement, and after an excavation has begun.
		if (map.IsPlacementState() || map.State == MapScene.MapState.HeroPlacement || isExcavateStarted)
		{
			return;
		}
		
		//make sure other objects are interactive if another object was interacted with while in "non-interactive" mode.
		if (isOnlyInteractive)
		{
			map.EnableAllInteractions();
		}
		
		//only open if no context menu is showing.
		if(ContextButtonMenu == null)
		{
			//if we were showing another thing, close it
			map.DeselectActiveFixture(false);
			map.PlayClickSound(gameObject);
			ShowContextMenu();
		}
		//destroy menu only if this is the same fixture that has an open menu.
		else
		{
			map.DeselectActiveFixture(true);
			return;
		}
		
		TryPressTween();
	}

	public void TryPressTween()
	{
		// Replays the button's release handling so the fixture gets a press animation even when
		// the menu was opened by code.
		button.OnPressUp(button);
	}
	
	public void SetOnlyInteractive()
	{
		isOnlyInteractive = true;
		SetInteractive(true);
	}
	
	public void SetInteractive(bool enabled)
	{
		// The bool cast is Unity's destroyed-or-null test, so fixtures built read-only without a
		// button are skipped.
		if((bool)button)
		{
			button.enabled = enabled;
		}
	}
	
	public void SetEnabled(bool enabled)
	{
		if (!enabled) {
			button.enabled = false;
			// Sprite and footprint are tinted together, grey-out when disabled and white when
			// enabled, so both always match the button state.
			if (gameObject.HasComponent<tk2dSprite>()) {
				gameObject.GetComponent<tk2dSprite>().color = InteractionController.DISABLED_COLOR;
			}
			if (Footprint != null) {
                Footprint.GetComponent<tk2dSprite>().color = InteractionController.DISABLED_COLOR;	
			}
		} else if (enabled) {
			button.enabled = true;
			if (gameObject.HasComponent<tk2dSprite>()) {
				gameObject.GetComponent<tk2dSprite>().color = Color.white;
			}
			if (Footprint != null) {
                Footprint.GetComponent<tk2dSprite>().color = Color.white;	
			}
		}
	}
	
	public void SetSelected()
	{
		map.SelectFixture(gameObject);
		EnableAlphaHighlight(true);
	}
	
	public void ErrorSuppress()
	{
		//Dummy to deal with bug in NGUI interaction.
	}
	
	public void EnableAlphaHighlight(bool enabled)
	{
		// Adds the pulse only if no TweenColor exists, so repeated selection never stacks tweens.
		// It ping-pongs the sprite toward 50% grey.
		if (enabled && gameObject.HasComponent<tk2dSprite>() && !gameObject.HasComponent<TweenColor>())
		{
			TweenColor tc = gameObject.AddComponent<TweenColor>();
			Color c = new Color(0.5f, 0.5f, 0.5f, 1f);
			tc.to = c;
			tc.style = UITweener.Style.PingPong;
			tc.Play();
		}
		else if (!enabled && gameObject.HasComponent<tk2dSprite>() && gameObject.HasComponent<TweenColor>())
		{
			Destroy(gameObject.GetComponent<TweenColor>());
			// Removing the tween can leave the sprite mid-pulse, so its color is reset to white.
			GetComponent<tk2dSprite>().color = Color.white;
		}
	}
	
	#endregion
	
	
	#region Data binding operations
	public void OnRemoveClick()
	{
		GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(EntityTemplateId, false);
		RequirementCollection excavateRequirements = entityTemplate.GetComponent<ExcavateComponent>().ExcavateRequirements;
		
		// This first gate checks only the counter requirement (guildhall level). The cost is
		// checked later, in Excavate.
		if(excavateRequirements.CheckRequirementType("Excavate", "CounterRequirement", null, levelCheckExtraData).Success)
		{
			CancelInteraction();
			
			ExcavatePopup popup = ServiceLocator.UIManager.OpenPopupImmediate<ExcavatePopup>("ExcavatePopup");
		
			string paramEntityName = JB.LocWithParams("excavate_title", Hash.Create("obstacle",entityName));
			string paramMessageText = JB.LocWithParams("excavate_desc", Hash.Create("obstacle",entityName.ToLower()));
			// The popup receives this controller and "Excavate" as the callback, so confirming
			// runs Excavate below.
			popup.Setup(paramEntityName, paramMessageText, "OK", this, "Excavate", entityTemplate);
		}
		else
		{
			// Stops the tap that triggered this error from also counting as a map click.
			map.IgnoreNextClick = true;
		
			ServiceLocator.UIManager.ShowFlyupText(excavateRequirements.GetLocalizedMessage("Excavate"), FlyupTextBehavior.ERROR);
		}
	}
	
	public void Excavate()
	{
		GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(EntityTemplateId, false);
		RequirementCollection excavateRequirements = entityTemplate.GetComponent<ExcavateComponent>().ExcavateRequirements;
		
		// Make sure the requirements are still met
		if (excavateRequirements.Check("Excavate").Success)
		{
			isExcavateStarted = true;
			
			// The effect spawns 0.3 s after the request and the fixture is removed 0.1 s later,
			// 0.4 s in total. The cost, trigger, HUD sync and transaction below all run
			// immediately, before either timer fires.
			this.SetTimeout(0.3f, delegate()
			{
				GameObject fx = ServiceLocator.ResourceCache.FetchPrefabFromDisk("Fx/UIAnims/GroundClearLightningGrey");
				fx.AddComponent<ParticleSystemAutoDestruct>();
				
				ServiceLocator.GameboardUIRoot.AddChild(fx);
				
				fx.transform.position = transform.position + new Vector3(-25, -200, -1);
				
				this.SetTimeout(0.1f, RemoveFixture);
			});
			
			excavateRequirements.Process("Excavate");
			ServiceLocator.TriggerManager.HandleTrigger(entityTemplate, "OnComplete");
			
			ServiceLocator.UIManager.TownHUD.SyncHUD(false);
			
			ExcavateFixtureTransaction transaction = new ExcavateFixtureTransaction(EntityId);
			
			transaction.queue();
		}
		else
		{
			// Per-resource deltas for the out-of-resource dialog, which is given this controller
			// and "Excavate" as its callback.
			Dictionary<string, int> shortagesMap = excavateRequirements.GetConsumeDeltas("Excavate");
			ServiceLocator.UIManager.ShowOutOfResource(shortagesMap, "debris", EntityTemplateId, this, "Excavate");
				
			CancelInteraction();
		}
	}
	
	public void RemoveFixture()
	{
		map.RemoveFixture(EntityId);
	}
	
	/// <summary>
	/// Used both before the confirmation popup and after a failed excavation, so the menu and
	/// highlight never stay up behind a popup.
	/// </summary>
	public void CancelInteraction()
	{
		CloseContextMenu();
		EnableAlphaHighlight(false);
	}
	
	public void CloseContextMenu()
	{
		DestroyContextMenuUI();
	}
	
	public void DestroyContextMenuUI()
	{
		DestroyContextMenuButtons();
		DestroyHudBuildingDescription();
		DestroyGameBoardBuildingDescription();
	}
	
	public void DestroyGameBoardBuildingDescription()
	{
		if (HeaderLabel != null)
		{
			TweenUtil.FadeOut(HeaderLabel, 0.25f);
			GameObject.Destroy(HeaderLabel, 0.25f);
		}
		HeaderLabel = null;
	}
	
	public void DestroyContextMenuButtons()
	{
		if(ContextButtonMenu != null) 
		{
			List<Transform> cmlist = ContextButtonMenu.GetComponent<UIGrid>().GetChildList();
			for(int index = 0; index < cmlist.Count; index++ )
			{
				// Buttons leave three times faster than they enter. Later buttons start sooner:
				// with two buttons, index 0 waits 3·0.075/3 = 0.075 s and index 1 waits 0.05 s.
				cmlist[index].GetComponent<TweenPosition>().duration /= 3f;
      			cmlist[index].GetComponent<TweenPosition>().delay = (cmlist.Count+1-index)*0.075f/3f;
				cmlist[index].GetComponent<TweenPosition>().PlayReverse();
				cmlist[index].GetComponent<TweenAlpha>().duration /= 3f;
      			cmlist[index].GetComponent<TweenAlpha>().delay = (cmlist.Count+1-index)*0.075f/3f;
				cmlist[index].GetComponent<TweenAlpha>().PlayReverse();
			}
			// The root lives for half a stagger step per button plus the first button's shortened
			// tween time; one button gives 0.0375 s plus that duration. The field is nulled at
			// once, so OnClick can open a fresh menu.
			GameObject.Destroy(ContextButtonMenu, cmlist.Count*0.075f/2f+cmlist[0].GetComponent<TweenPosition>().duration);
		    ContextButtonMenu = null;
		}
	}
	
	public void EnableClick()
	{
		button.messageName = "OnClick";
	}
	
	/// <summary>
	/// Tears down the HUD and board UI, which are not children of this object and would otherwise
	/// outlive it.
	/// </summary>
	void OnDestroy()
	{
		DestroyContextMenuUI();
	}
	#endregion
}
