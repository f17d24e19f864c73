using UnityEngine;
using System.Collections.Generic;

public class EventStateInteraction : BaseInteraction
{
	public EventStateInteraction()
	{
		
	}
	
	/// <summary>
	/// The remove button appears only while the fixture is in its inactive event state; otherwise
	/// the list is empty.
	/// </summary>
	public override List<ContextMenuButton> GetContextMenuButtons()
	{
		List<ContextMenuButton> list = new List<ContextMenuButton>();
		//This is basically just the inactivetimed fixtures state before it's time to self destruct.
		//We remove it to reward the user before it auto destructs
		if (this.Controller.FixtureData.HasInactiveEventState())
		{
			GameObject obj = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuButton");
			obj.GetComponent<ContextMenuButton>().Init(this, "OnRemoveClick", JB.Loc("context_menu_remove"), true);
			GameObject iconObj = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuIconDebris");
			obj.AddChild( iconObj );
			iconObj.GetComponent<UIWidget>().depth = 2;
			iconObj.transform.localPosition = new Vector3(0f, 0.0f, 0.0f);
			iconObj.transform.localScale = Vector3.one;
			list.Add(obj.GetComponent<ContextMenuButton>());
		}
		
		return list;
	}

	//Quick animation when the user taps to remove it early
	public void OnRemoveClick() {
		// Interaction is cancelled first so no menu stays open during the removal effect.
		Controller.CancelInteraction ();
		this.StartRemoveFixture ();
	}
	
	//Hacked way to show a debris and dust animation for the fixture to be removed
	public void StartRemoveFixture()
	{
		// Play FX for destroying
		this.SetTimeout(0.3f, () => { 
				GameObject seaweedFx = ServiceLocator.ResourceCache.FetchPrefabFromDisk ("Fx/UIAnims/GroundClearLightningGrey");
				seaweedFx.AddComponent<ParticleSystemAutoDestruct> ();
				ServiceLocator.GameboardUIRoot.AddChild(seaweedFx);
				seaweedFx.transform.position = this.transform.position + new Vector3(-25f, -200f, -1f);
				this.SetTimeout(0.1f, RemoveFixture);
		});
	}
	
	//After the animation, actually give rewards and destroy without the animation
	public void RemoveFixture()
	{
		GameObject fixtureObj = ServiceLocator.EntityTemplates.getEntityTemplateByName( Controller.EntityTemplateId ); 
		// Destroy triggers run first; flyups below are only shown for their resource grants, not
		// granted again.
		ServiceLocator.TriggerManager.HandleTrigger(fixtureObj, "OnDestroy", null);
		
		if( fixtureObj.HasComponent<TriggerComponent>()  && ( fixtureObj.GetComponent<TriggerComponent>().GetTriggersByKey("OnDestroy") != null) )
		{
			TriggerData[] triggers = fixtureObj.GetComponent<TriggerComponent>().GetTriggersByKey("OnDestroy");
			
			foreach( TriggerData trigger in triggers )
			{
				if( trigger.ActionType == "GrantResource" )
				{
					ServiceLocator.UIManager.ShowResourceFlyup(trigger.ActionKey, trigger.ActionQuantity, 0.0f);
				}
			}
		}
		
		if( this.Controller.FixtureData.EventState != null && this.Controller.FixtureData.EventState.LootRolls != null )
		{
			foreach( KeyValuePair<string, int> kvp in this.Controller.FixtureData.EventState.LootRolls )
			{
				// Items that need a blocking inbox claim are only announced here and left for the
				// inbox.
				if( ServiceLocator.Inbox.RequiresBlockingClaim(kvp.Key) )
				{
					string flyupText = JB.LocWithParams("inbox_defer", Hash.Create("item", kvp.Key.FormatResourceAmount( kvp.Value ) ) );
					ServiceLocator.UIManager.ShowFlyupText( flyupText, FlyupTextBehavior.DEFAULT, "FlyupText", 0f );
				}
				else
				{
					GameState.Player.GrantResource( kvp.Key, kvp.Value );
					ServiceLocator.UIManager.ShowResourceFlyup(kvp.Key, kvp.Value, 0.0f);
				}
			}
		}
		
		//I know this is inefficient... but updating "HUD" after doesn't work coz the mouse down event in GameboardUIListener
		// calls syncHUD in the collider method SERVICELOCATOR.UIMANAGER.IsMouseOverUI which is weird.
		ServiceLocator.UIManager.TownHUD.SyncHUD (false);

		// Remove it on the server.
		DestroyEventBuildingTransaction transaction = new DestroyEventBuildingTransaction (Controller.EntityId);
		transaction.queue ();
		
		// Removal from the map comes last, after rewards and the server call are queued, since
		// earlier steps still read this fixture's data.
		this.Map.RemoveFixture(Controller.EntityId);
	}
}
