/*
 * Handles a defensive fixture. Only templates whose DefensiveComponent is MasterDefense get a
 * menu: a configure-defense button and a defense log button. The visual state is Default when
 * attention is needed and Active otherwise. Attention is needed when the PvP manager reports the
 * fixture is not fully defending, or when defense power is under 80% of optimal and the session
 * lacks DidViewDefenseConfig. Default opens the map gate and shows a warning pick. Active closes
 * the gate after a delay. showDefenders builds a grid of hero chiclets from the defense record's
 * hero ids and keeps it in heroGrid until destroyHeroGrid removes it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DefensiveInteraction : BaseInteraction
{
	/// <summary>
	/// Defense record for this fixture, loaded in Init; it holds the hero id slots.
	/// </summary>
	protected DefensiveData defenseData;
	/// <summary>
	/// Grid created by showDefenders; null whenever no grid is shown.
	/// </summary>
	protected GameObject heroGrid;
	protected GameObject RushIcon;

	public DefensiveInteraction()
	{
	}

	public override void Init(InteractionController controller)
	{
		base.Init (controller);
		this.defenseData = GameState.Map.Fixtures [Controller.EntityId].Defensive;
	}

	public override List<ContextMenuButton> GetContextMenuButtons ()
	{
		GameObject defensiveObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.Controller.EntityTemplateId);

		// Non-master defenses get no menu at all.
		if (!defensiveObj.GetComponent<DefensiveComponent> ().MasterDefense)
		{
			return null;
		}

		List<ContextMenuButton> list = new List<ContextMenuButton> ();
		
		GameObject obj = ServiceLocator.ResourceCache.FetchPrefabFromDisk ("ContextMenuButton");
		obj.GetComponent<ContextMenuButton>().Init (this, "ShowPopup", JB.Loc("context_menu_defend"), true);
		GameObject iconObj = ServiceLocator.ResourceCache.FetchPrefabFromDisk ("ContextMenuIconDefend");
		obj.AddChild( iconObj );
		iconObj.transform.localPosition = new Vector3 (0f, 0f, 0f);
		iconObj.transform.localScale = Vector3.one;
		iconObj.GetComponent<UIWidget> ().depth = 2;
		// The badge on the configure button follows isAttentionNeeded.
		obj.GetComponent<ContextMenuButton> ().ShowNotification (this.isAttentionNeeded ());
		list.Add (obj.GetComponent<ContextMenuButton> ());
		
		GameObject obj2 = ServiceLocator.ResourceCache.FetchPrefabFromDisk ("ContextMenuButton");
		// Uses the same label key as the first button; the two differ only in callback and icon.
		obj2.GetComponent<ContextMenuButton>().Init (this, "ShowDefenseLog", JB.Loc("context_menu_defend"), true);
		GameObject iconObj2 = ServiceLocator.ResourceCache.FetchPrefabFromDisk ("ContextMenuIconDefendLog");
		obj2.AddChild( iconObj2 );
		iconObj2.transform.localPosition = new Vector3 (0f, 0f, 0f);
		iconObj2.transform.localScale = Vector3.one;
		iconObj2.GetComponent<UIWidget> ().depth = 2;
		list.Add (obj2.GetComponent<ContextMenuButton> ());
		
		return list;
	}

	public override void UpdateInteraction()
	{
		if (!this.isAttentionNeeded ())
		{
			this.SetVisualState( "Active" );
		}
		else
		{
			this.SetVisualState( "Default" );
		}
	}

	public bool isAttentionNeeded()
	{
		// The && binds tighter than ||. Full defending with weak power asks for attention only
		// until DidViewDefenseConfig is in the session state; not fully defending always does.
		return !ServiceLocator.PvpManager.IsFullyDefending () || (!this.hasOptimalDefenders () && !GameState.Player.SessionState.ContainsKey("DidViewDefenseConfig"));
	}

	protected override void HandleVisualState (string newState)
	{
		switch ( newState )
		{
		case "Active":
			this.setActiveState();
			break;
		case "Default":
			this.setDefaultState();
			break;
		}
	}

	protected void setActiveState()
	{
		// The gate closes 0.75 seconds after the state changes.
		this.SetTimeout (0.75f, delegate {
			this.Map.CloseGate();
		});
	}

	protected void setCollectState()
	{
		GameObject defensiveObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.Controller.EntityTemplateId);
		ChicletGuitarPick infoPick = this.ChicGuitarPick.GetComponent<ChicletGuitarPick> ();

		//Our current refresh process destroys the default icon and shows the status icon for the defense. In order to keep the expected behavior of the defendable gates, gotta do this hack.
		if(!defensiveObj.GetComponent<DefensiveComponent>().MasterDefense){
			// Non-master defenses hide the info pick entirely.
			infoPick.gameObject.SetActive(false);
		}

		else{
			this.SetActionText ("ContextMenuIconDefend", "Full");
			infoPick.EnableIcon (true);
			infoPick.SetAsXLargePick("GuitarPickGreenBGStroke@sprite.png");
			infoPick.EnableFullIcon(false);
			this.Map.CloseGate ();
		}
	}

	protected void setDefaultState()
	{
		GameObject defensiveObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.Controller.EntityTemplateId);
		ChicletGuitarPick infoPick = this.ChicGuitarPick.GetComponent<ChicletGuitarPick> ();

		//Hack to reset the UI. repurpose the base defense model to show a gate as well
		if(!defensiveObj.GetComponent<DefensiveComponent>().MasterDefense){
			infoPick.gameObject.SetActive(false);
		}

		else{

			// Re-enables the pick and its text, since the other branch deactivates the pick's
			// object.
			infoPick.gameObject.SetActive(true);
			infoPick.ActionTextPick.SetActive(true);

			// While upgrading, the action text sits at y 25 instead of -7.
			if(this.Controller.IsUpgrading())
			{
				infoPick.ActionTextPick.transform.localPosition = new Vector3 (0f, 25f);
			}

			else{
				infoPick.ActionTextPick.transform.localPosition = new Vector3 (0f, -7f);
			}

			//hack for the Pizza Vault, actually named director's office in data
			if(defensiveObj.GetComponent<DefensiveComponent>().MasterDefense)
			{
				this.SetActionText ("ContextMenuIconDefend", "Default");
				this.Map.OpenGate();
			}

			// A small pick in the warning colour with an exclamation icon replacing the plus icon.
			infoPick.SetAsSmallPick(infoPick.WarningBackgroundColor);
			infoPick.EnableIcon(false);
			infoPick.OverridePlusIcon ("IconExclaim100@sprite");
		}
	}

	public bool hasDefenders()
	{
		bool defendersPresent = false;
		
		if( this.defenseData != null )
		{
			// True if any slot holds a non-empty id. A null record or all-empty slots give false.
			foreach( string i in this.defenseData.HeroIds )
			{
				defendersPresent = defendersPresent || !String.IsNullOrEmpty(i);
			}
		}
		
		return defendersPresent;
	}

	public bool hasOptimalDefenders()
	{
		double currentDefensePower = ServiceLocator.PvpManager.GetCurrentDefensePower ();
		// With an optimal power of 1000, a current power of 900 passes and 750 fails.
		double optimalDefensePower = ServiceLocator.PvpManager.GetOptimalDefensePower ();

		// The 80% Rule
		return currentDefensePower >= (optimalDefensePower * .8f);
	}

	protected void showDefenders()
	{
		// When the fixture is deselected, any grid is removed and nothing is rebuilt.
		if(!this.Controller.IsFixtureSelected())
		{
			this.destroyHeroGrid();
			return;
		}
		
		// Each call rebuilds the grid from scratch.
		this.destroyHeroGrid();
		
		this.heroGrid = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuRoot");
		this.Controller.AddGameboardUI( this.heroGrid );
		
		foreach( string entityId in this.defenseData.HeroIds )
		{				
			// Empty slots are skipped, and each remaining id must be a key in
			// GameState.Player.Heroes.
			if( String.IsNullOrEmpty( entityId ) )
				continue;
			GameObject heroGem = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ChicGuitarPick");
			heroGem.GetComponent<ChicletGuitarPick>().SetHeroChiclet( GameState.Player.Heroes[entityId], false );
			this.heroGrid.AddChild( heroGem );
			heroGem.transform.localPosition = Vector3.zero;
			heroGem.transform.localScale = Vector3.one;
		}
		
		this.heroGrid.GetComponent<UIGrid>().cellWidth = 60f;
		this.heroGrid.GetComponent<UIGrid>().cellHeight = 60f;
		// A wee hack to deviate from standard diamond shapes, appropriate for a vertically aligned list of chiclets
		this.heroGrid.GetComponent<UIGrid>().maxPerLine = 5;
		this.heroGrid.GetComponent<UIGrid>().Reposition();
		
		// Counts all slots, empty ones included. With 7 slots, floor(7/5)=1 gives 60, then
		// 60/2-30=0 and +85 makes 85. With 10 slots, 120 gives 30, then 115. With under 5 slots
		// the result is 85.
		float firstChicletOffset = this.heroGrid.GetComponent<UIGrid>().cellHeight * Mathf.Floor( (float)this.defenseData.HeroIds.Count / (float)this.heroGrid.GetComponent<UIGrid>().maxPerLine );
		float heroGridTargetYOffset = firstChicletOffset > 0f ? firstChicletOffset / 2f - this.heroGrid.GetComponent<UIGrid>().cellHeight / 2f : 0f;
		heroGridTargetYOffset += 85;
		
		// Placed relative to the context menu root's world position.
		heroGrid.transform.position = ContextMenuRoot.transform.position + new Vector3( 0, heroGridTargetYOffset, 0);
	}
	
	protected void destroyHeroGrid()
	{
		if( this.heroGrid != null )
		{
			this.heroGrid.DestroyAllChildren();
			GameObject.Destroy( this.heroGrid );
			this.heroGrid = null;
		}
	}
	
	/// <summary>
	/// Reports dirty when there is no grid, or when a shown hero is no longer in the slots. Heroes
	/// that were added are not detected.
	/// </summary>
	public bool IsHeroGridDirty()
	{
		if( this.heroGrid != null )
		{
			List<Transform> chicList = this.heroGrid.GetComponent<UIGrid>().GetChildList();
			
			foreach( Transform chic in chicList )
			{
				if( !this.defenseData.HeroIds.Contains( chic.gameObject.GetComponent<ChicletGuitarPick>().HeroData.EntityId) )
				{
					return true;
				}
			}
			return false;
		}
		return true;
	}
	
	public void ShowPopup()
	{
		ConfigureDefensePopup popup = ServiceLocator.UIManager.OpenPopupImmediate<ConfigureDefensePopup>("ConfigureDefensePopup", true, true);
		popup.Setup(this.Controller);
	}

	public void ShowDefenseLog ()
	{
		BattleLogPopup battleLogPopup = ServiceLocator.UIManager.OpenPopupImmediate<BattleLogPopup>("GatehouseLogPopup", true, true);
		battleLogPopup.Setup (GameState.Player.DefenseHistory);
	}

	protected override void OnProgressBarComplete()
	{
		// Unity objects that have been destroyed compare equal to null, so a late callback stops
		// here.
		if (this == null)
			return;
		
		RefreshInteraction();
		ServiceLocator.UIManager.TownHUD.SyncHUD(false);
		ServiceLocator.UIManager.SyncPopup();

		//We need this hook here for gutes because their timer's hero slots don't work like the others
		ServiceLocator.UIHookManager.TryTimerCompleteSkip (this.Controller.EntityTemplateId);
	}

	//Accounts for gutes' timer as well.
	public override bool IsEmptyState(string state) {
		// Empty whenever the fixture is selected, or when the state is Active.
		return (Controller.IsFixtureSelected() || state == "Active");
	}
}
