/*
 * Drives a cauldron fixture on the map. Init loads its CauldronData from the game state by entity
 * id, and every other member reads or changes that record, so Init must run first. Production is
 * running while the projected server time in seconds is before ProductionStart plus the
 * ProcessTime of the producing template's ShopComponent. Once that point passes, the output waits
 * to be claimed. UpdateInteraction maps this to the Active, Collect or Default visual state, and
 * the context menu offers either Make or Rush. Claim, rush and cancel each update the local record
 * and queue a matching server transaction.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CauldronInteraction : BaseInteraction
{
	/// <summary>
	/// Shared record of what is producing and when it started; assigned in Init and replaced by
	/// nothing else here.
	/// </summary>
	protected CauldronData cauldronData;

	public CauldronInteraction()
	{
	}

	public override void Init(InteractionController controller)
	{
		base.Init (controller);
		// The fixture must already be in GameState.Map.Fixtures under this entity id.
		this.cauldronData = GameState.Map.Fixtures[Controller.EntityId].Cauldron;
	}

	public override List<ContextMenuButton> GetContextMenuButtons ()
	{
		if (this.Controller.IsUpgrading ())
		{
			// Returns null rather than an empty list, so no menu is built during an upgrade.
			return null;
		}
		List<ContextMenuButton> list = new List<ContextMenuButton> ();

		GameObject obj = ServiceLocator.ResourceCache.FetchPrefabFromDisk ("ContextMenuButton");

		// IsProducing is also false once the timer has finished, so Make is offered while output
		// is still waiting to be claimed.
		if(!this.IsProducing ())
		{
			obj.GetComponent<ContextMenuButton>().Init (this, "Cauldron", JB.Loc("context_menu_make"), true);
			GameObject iconObj = ServiceLocator.ResourceCache.FetchPrefabFromDisk ("ContextMenuIconCauldron");
			obj.AddChild( iconObj );
			iconObj.transform.localPosition = new Vector3 (0f, 0f, 0f);
			iconObj.transform.localScale = Vector3.one;
		}
		else
		{
			obj.GetComponent<ContextMenuButton>().InitRush( this, "RushCauldron", JB.Loc("context_menu_rush"), true);
			GameObject iconObj = ServiceLocator.ResourceCache.FetchPrefabFromDisk ("ContextMenuIconRush");

			GameObject cauldronObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.cauldronData.CurrentlyProducing);
			ShopComponent shopComponent = cauldronObj.GetComponent<ShopComponent>();

			Dictionary<string, object> context = new Dictionary<string, object>();
			// Whole seconds left, truncated toward zero: start 1000, ProcessTime 300 and now
			// 1250.7 give (int)49.3 = 49.
			context["timeRemaining"] = (int)( this.cauldronData.ProductionStart + shopComponent.ProcessTime - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d);

			Dictionary<string, int> consumeDeltas = shopComponent.ShopRequirements.GetConsumeAmounts("Rush", context );

			// The consume amounts for Rush must contain this key, or the indexer throws.
			int premiumCost = consumeDeltas["e_resource_premium"];

			// At zero or below, the icon keeps the prefab's own label.
			if(premiumCost <= 0)
			{
				//It's free!
			}
			else
			{
				// N0 adds group separators and no decimals, so 1500 shows as 1,500 in an English
				// culture.
				iconObj.GetComponentInChildren<UILabel>().text = premiumCost.ToString("N0");
			}
			obj.AddChild( iconObj );
			iconObj.transform.localPosition = new Vector3 (0f, 0f, 0f);
			iconObj.transform.localScale = Vector3.one;
		}

		list.Add (obj.GetComponent<ContextMenuButton> ());

		return list;
	}

	public override void UpdateInteraction()
	{
		//Don't change state if we are in the middle of playing an fx.
		if(this.Controller.playingFx)
			return;

		// When something is producing, exactly one of the first two checks holds. When nothing is,
		// both are false and Default applies.
		if( this.IsProducing () )
		{
			this.SetVisualState( "Active" );
		}
		else if( this.CanClaimProduction() )
		{
			this.SetVisualState( "Collect" );
		}
		else
		{
			this.SetVisualState( "Default" );
		}
	}

	public bool IsProducing()
	{
		if (!String.IsNullOrEmpty (this.cauldronData.CurrentlyProducing))
		{
			GameObject cauldronObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.cauldronData.CurrentlyProducing);
			// Uses a strict comparison, so at the exact end second CanClaimProduction becomes true
			// instead.
			return ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d < (this.cauldronData.ProductionStart + cauldronObj.GetComponent<ShopComponent>().ProcessTime);
		}
		return false;
	}

	public bool CanClaimProduction()
	{
		if (!String.IsNullOrEmpty (this.cauldronData.CurrentlyProducing))
		{
			GameObject cauldronObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.cauldronData.CurrentlyProducing);
			return ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d >= (this.cauldronData.ProductionStart + cauldronObj.GetComponent<ShopComponent>().ProcessTime);
		}
		return false;
	}
	
	public void CancelProduction()
	{
		// Clears the local record before refreshing, so the refresh already sees an empty
		// cauldron; the server is told afterwards.
		this.cauldronData.Init ();
		this.RefreshInteraction ();
		CauldronCancelTransaction trans = new CauldronCancelTransaction(Controller.EntityId);
		trans.queue ();
	}

	protected override void HandleVisualState (string newState)
	{
		// Any state other than these three is ignored.
		switch ( newState )
		{
		case "Active":
			this.setActiveState();
			break;
		case "Collect":
			this.setCollectState();
			break;
		case "Default":
			this.setDefaultState();
			break;
		}
	}

	protected void setActiveState()
	{
		// Only reached from the Active state, so CurrentlyProducing is set.
		GameObject targetObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.cauldronData.CurrentlyProducing);
		
		this.SetProgressBar( this.cauldronData.ProductionStart, targetObj.GetComponent<ShopComponent>().ProcessTime, false );
	}

	protected void setCollectState()
	{
		GameObject targetObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.cauldronData.CurrentlyProducing);
		Dictionary<string, double> grants = ServiceLocator.TriggerManager.GetGrants(targetObj.GetComponent<TriggerComponent> ().GetTriggersByKey("OnClaim"), null);

		foreach (KeyValuePair<string, double> kvp in grants)
		{
			GameObject resourceObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(kvp.Key);
			AssetComponent assetData = resourceObj.GetComponent<AssetComponent>();
			ShowHarvestPick(kvp.Key, assetData.Icon);
			// Only the first grant's icon is shown on the harvest pick.
			break;  //There should only be one grant.
		}
	}

	protected void setDefaultState()
	{
		SetActionText("ContextMenuIconCauldron", "Default");
	}

	public void Cauldron()
	{
		// Opens the shop popup for this fixture's CauldronComponent; does nothing while upgrading.
		if (!this.Controller.IsUpgrading ())
		{
			
			GameObject entityTemplateObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.Controller.EntityTemplateId); 
			
			CauldronPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<CauldronPopup>("CauldronShopPopup", true, false);
			popup.Setup (entityTemplateObj.GetComponent<CauldronComponent>(), this.Controller);
		}
	}

	public void ClaimCauldron()
	{
		// The template must be read before CurrentlyProducing is cleared below.
		GameObject resourceObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(cauldronData.CurrentlyProducing);
		// Runs the template's OnClaim triggers locally, before the server transaction is queued.
		ServiceLocator.TriggerManager.HandleTrigger(resourceObj, "OnClaim", null); 

		//Update cauldron data to reflect change to there being nothing producing
		CauldronClaimTransaction trans = new CauldronClaimTransaction (this.Controller.EntityId);
		trans.queue ();
		// Clearing this makes IsProducing and CanClaimProduction false, so the next update shows
		// Default.
		cauldronData.CurrentlyProducing = null;

		//Show flyup for whatever the cauldron was producing
		Dictionary< string, double > txSummary = ServiceLocator.TriggerManager.GetGrants( resourceObj.GetComponent<TriggerComponent>().GetTriggersByKey("OnClaim"), null );
		GameObject claimedObj = null;
		double totalReward = 0.0d;

		// Takes only the first grant with a non-empty key, so totalReward is that one grant's
		// value.
		foreach( KeyValuePair<string, double> kvp in txSummary )
		{
			if( !String.IsNullOrEmpty(kvp.Key) )
			{
				claimedObj = ServiceLocator.EntityTemplates.getEntityTemplateByName( kvp.Key );
				totalReward += kvp.Value;
				break;
			}
		}

		this.ClearHarvestPick ();

		if(claimedObj != null)
		{
			AssetComponent claimedAssetData = claimedObj.GetComponent<AssetComponent> ();
			this.Controller.PlayFX (claimedAssetData.HarvestFull, new Vector3 (0, 150f, 0), true);
			// The flyup uses the double's default text, so a reward of 25.0 shows as 25.
			ServiceLocator.UIManager.ShowGameboardFlyup (this.gameObject, totalReward.ToString (), new Color (1.0f, .6f, .2f), 50);
			ServiceLocator.SoundManager.PlayClip ("GM_UI_Collect_Cauldron_01");
		}
	}

	public void RushCauldron()
	{
		GameObject targetObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.cauldronData.CurrentlyProducing);
		ShopComponent shopComponent = targetObj.GetComponent<ShopComponent>();

		Dictionary<string, object> context = new Dictionary<string, object>();
		context["timeRemaining"] = (int)( this.cauldronData.ProductionStart + shopComponent.ProcessTime - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d);

		//If it's a free rush, no need to show a confirmation
		if(shopComponent.ShopRequirements.IsFreeRush ((int)context["timeRemaining"]))
		{
			// A free rush skips the confirmation and applies at once.
			this.OnRushConfirmed();
		}
		else
		{
			RushPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<RushPopup>("RushPopup", true, false);
			
			string message = "Finish production now?";
			
			// The popup is given this object and the name OnRushConfirmed, along with the seconds
			// left.
			popup.Setup(  "Rush Cauldron?", message, "OK", this, "OnRushConfirmed", (int)context["timeRemaining"], shopComponent.ShopRequirements, -1, false, string.Empty, string.Empty );
		}
	}

	public void OnRushConfirmed()
	{
		GameObject targetObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.cauldronData.CurrentlyProducing);
		ShopComponent shopComponent = targetObj.GetComponent<ShopComponent>();

		//Try to process rush
		Dictionary<string, object> context = new Dictionary<string, object>();
		// Recomputed here because time passes while the confirmation popup is open.
		context["timeRemaining"] = (int)( this.cauldronData.ProductionStart + shopComponent.ProcessTime - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d);
		
		if( shopComponent.ShopRequirements.Check("Rush", null, context).Success )
		{
			// Resources are consumed only after Check succeeds with the same context.
			shopComponent.ShopRequirements.Process("Rush", null, context);
			// QueueTransaction
			CauldronRushTransaction trans = new CauldronRushTransaction (Controller.EntityId);
			trans.queue ();
			// The local record is changed after the transaction is queued, then the fixture is
			// deselected.
			this.cauldronData.RushProduction();
			this.Map.DeselectActiveFixture( true );
			
			//Refresh all notifications
			ServiceLocator.LocalNotifManager.ScheduleAllNotifs();
		}
		else
		{
			Dictionary<string, int> requisiteDeltas = shopComponent.ShopRequirements.GetConsumeDeltas("Rush", context);
			
			// Passes this object and OnRushConfirmed again along with the missing amounts.
			ServiceLocator.UIManager.ShowOutOfResource(requisiteDeltas, "Cauldron", this.Controller.EntityTemplateId, this, "OnRushConfirmed", null, false);
		}
	}
}
