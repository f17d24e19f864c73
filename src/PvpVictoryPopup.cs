/*
 * Ends a battle by showing the outcome and recording results. Init branches on VictoryStars. A win
 * records stats, raffle tickets and counters, fills the coin, material and bonus displays, and
 * builds a PumpQueue that reveals them in turn. A loss shows a random tip, records loss stats and
 * sets up the taunt label. A nonempty CombatEntityTemplateId selects the PvE path and an empty one
 * selects PvP. OnOpen starts the queued reveal, and OnDoneClick first offers any pending
 * recording, then sends a chosen taunt, leaves combat and closes.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class PvpVictoryPopup : PopupBehavior
{
	public UILabel VictoryLabel;
	
	public UILabel LootLabel;
	
	public UILabel TrophyLabel;
	public UILabel TrophyAmountLabel;

	public UILabel CoinLabel;
	
	public UILabel MaterialLabel;
	
	public UILabel DoneButtonLabel;

	public UILabel TipLabel;
	
	public UILabel ExtraRewardLabel;
	
	public UILabel TauntLabel;
	
	public GameObject CoinRoot;

	public GameObject MaterialRoot;
	
	public GameObject RewardsPanel;
	
	public GameObject DoneButton;
	
	public GameObject Background;
	
	public GameObject GodRays;
	
	public GameObject TrophyRoot;
	public GameObject RewardRoot;

	public GameObject EveryPlayButton;
	
	protected int numStars = 0;
	
	/// <summary>
	/// Built only on a win; OnOpen uses a null value here to detect a defeat and stops recording at
	/// once.
	/// </summary>
	protected PumpQueue displayPump;

	protected PvpBattleResult result;
	
	/// <summary>
	/// Set by OnTauntSelected and sent to the opponent in OnDoneClick when nonempty.
	/// </summary>
	protected string tauntId;

	
	/// <summary>
	/// Init must run before the popup opens, since OnOpen depends on the displayPump that Init
	/// creates.
	/// </summary>
	public void Init( PvpBattleResult result )
	{
		this.result = result;
		
		ServiceLocator.SoundManager.RemoveBackgroundMusic();

		// reward bringing 1000 or more power into battle
		if (ServiceLocator.PvpManager.AttackerPower >= 1000) 
		{
			ServiceLocator.Raffle.RecordRaffleTicket("Brought 1000 or more power into battle!", 7);
		}

        ServiceLocator.SoundManager.EnableAmbience();
        ServiceLocator.SoundManager.LowPass = false;

		// Any positive VictoryStars count takes the victory path.
		if( result.VictoryStars > 0 )
		{
			// A nonempty template id marks a PvE fight, which ends a combat milestone and counts
			// pve stats instead of PvP achievements and counters.
			if(!string.IsNullOrEmpty( ServiceLocator.PvpManager.CombatEntityTemplateId ))
			{
				JB.EndCombatMilestone( ServiceLocator.PvpManager.CombatEntityTemplateId );

				// campaign stages raffle
				if(ServiceLocator.PvpManager.CombatEntityTemplateId == "e_combat_pve_campaign01_01") 
				{
					ServiceLocator.Raffle.RecordRaffleTicket("Beat the Crull brothers", 2);
				}
				if(ServiceLocator.PvpManager.CombatEntityTemplateId == "e_combat_pve_campaign01_02") 
				{
					ServiceLocator.Raffle.RecordRaffleTicket("Beat the Seawatch Trio", 3);
				}
				
				ServiceLocator.Stats.Count( "pve", "win", ServiceLocator.PvpManager.AttackerPower.ToString(), ServiceLocator.PvpManager.DefenderPower.ToString(), ServiceLocator.PvpManager.CombatEntityTemplateId, ServiceLocator.PvpManager.AreHeroesFullyStaffed.ToString(), ServiceLocator.PvpManager.AreUnitsFullyStaffed.ToString() );
			}
			else
			{
				ServiceLocator.AchievementManager.UpdateAchievementProgress( AchievementManager.PVP_MATCH, 1, 0 );
				
				// check how many trophies the player holds
				if (GameState.Player.GetResourceValue("e_resource_pvp_trophy") >= 100) {
					ServiceLocator.Raffle.RecordRaffleTicket("Got 100+ Trophies", 3);
				}
				if (GameState.Player.GetResourceValue("e_resource_pvp_trophy") >= 500) {
					ServiceLocator.Raffle.RecordRaffleTicket("Got 500+ Trophies", 5);
				}
				if (GameState.Player.GetResourceValue("e_resource_pvp_trophy") >= 1000) {
					ServiceLocator.Raffle.RecordRaffleTicket("Got 1000+ Trophies", 10);
				}
				
				// check if the player is one of the Raffle players
				if (ServiceLocator.PvpManager.DefenderName == "RPike") {
					ServiceLocator.Raffle.RecordRaffleTicket("Stole Resources from Pike", 5);
				}
				if (ServiceLocator.PvpManager.DefenderName == "Tamsin") {
					ServiceLocator.Raffle.RecordRaffleTicket("Stole Resources from Tamsin", 5);
				}
				
				// check if the player won a revenge match against another player
				if (ServiceLocator.PvpManager.WasRevenge) {
					ServiceLocator.Raffle.RecordRaffleTicket("Won a revenge against another player", 7);
				}

				// The counter is incremented before it is read, so the first win reads 1 and
				// records the first ticket. From the tenth win on, both tickets are recorded on
				// every win.
				GameState.Player.incrementCounter( "PVPAttackWins" );
				
				int totalWins = (int)GameState.Player.GetCounterValue("PVPAttackWins");
				
				if (totalWins >= 1) {
					ServiceLocator.Raffle.RecordRaffleTicket("Won a pvp match", 1);
				}
				if (totalWins >= 10) {
					ServiceLocator.Raffle.RecordRaffleTicket("Won 10 or more pvp matches", 3);
				}

				ServiceLocator.Stats.Count( "pvp", "attack_win", ServiceLocator.PvpManager.AttackerPower.ToString(), ServiceLocator.PvpManager.DefenderPower.ToString(), result.AttackerTrophyDelta.ToString(), result.TotalCoins.ToString(), result.TotalMaterials.ToString() );

				ServiceLocator.Stats.Count( "pvp", "attack_win_" + GameState.Player.GuildhallLevel.ToString(), ServiceLocator.PvpManager.AttackerPower.ToString(), ServiceLocator.PvpManager.DefenderPower.ToString(), result.AttackerTrophyDelta.ToString(), result.TotalCoins.ToString(), result.TotalMaterials.ToString() );

				ServiceLocator.Stats.Count( "pvp", "attack_win_resources", GameState.Player.GuildhallLevel.ToString(), result.TotalCoins.ToString(), result.TotalMaterials.ToString(), result.StolenCoins.ToString(), result.StolenMaterials.ToString() );

				if( result.BonusCoins > 0 || result.BonusMaterials > 0 )
				{
					ServiceLocator.Stats.Count( "pvp", "attack_win_bonus", GameState.Player.GuildhallLevel.ToString(), result.BonusCoins.ToString(), result.BonusMaterials.ToString() );
				}
				
				// The lossless stat is counted only when nothing was stolen yet some coins or
				// materials were still gained.
				if( result.StolenCoins == 0 && result.StolenMaterials == 0 )
				{
					if( result.TotalCoins > 0 || result.TotalMaterials > 0 )
					{
						ServiceLocator.Stats.Count( "pvp", "attack_win_lossless", GameState.Player.GuildhallLevel.ToString(), result.TotalCoins.ToString(), result.TotalMaterials.ToString() );
					}
				}
			}
			
			ServiceLocator.SoundManager.PlayClip( "Combat_Victory_Stinger" );
			
			DoneButtonLabel.text = JB.Loc( "button_label_done" );
			
			CoinLabel.text = result.TotalCoins.ToString( "N0" );
			
			MaterialLabel.text = result.TotalMaterials.ToString( "N0" );

			// The break below limits this to the first extra reward. Its icon loads
			// asynchronously, and the count label is updated inside the load callback.
			if(RewardRoot != null && result.HasExtraRewards)
			{
				foreach( KeyValuePair<string,int> kvp in result.ExtraRewards )
				{
					GameObject itemTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName( kvp.Key );
					
					AssetComponent assetComp = itemTemplate.GetComponent<AssetComponent>();
					
					ServiceLocator.ResourceCache.Create( assetComp.FramedIcon, this.RewardRoot, delegate ( GameObject go) 
					{
						if( go != null )
						{
							this.RewardRoot.AddChild( go );
							go.transform.localPosition = Vector3.zero;
							go.transform.localScale = Vector3.one;
							// The icon is placed one depth above the Done button's label and
							// resized to the medium UI size.
							go.GetComponent<UIWidget>().depth = this.DoneButtonLabel.GetComponent<UIWidget>().depth + 1;
							
							UIBasicSprite baseSprite = go.GetComponent<UIBasicSprite>();
							int size = GameConstants.UI_SIZE_MEDIUM;
							baseSprite.width = size;
							baseSprite.height = size;
							
							// A count above one shows the quantity, so 3 gives "<3"; a single item
							// hides the label.
							if( kvp.Value > 1 )
							{
								ExtraRewardLabel.gameObject.SetActive( true );
								
								ExtraRewardLabel.text = "<" + kvp.Value.ToString( "N0" );
							}
							else
							{
								ExtraRewardLabel.gameObject.SetActive( false );
							}
						}
					}
					);
					
					break; // we can only show one reward bonus
				}
			}
			else
			{
				if( ExtraRewardLabel != null )
				{
					ExtraRewardLabel.gameObject.SetActive( false );
				}
			}
			
			// The reveal order is trophies (only for a nonzero trophy delta), coins, then
			// materials, each followed by a 0.2 s pause. Recording stops next, and the Done button
			// appears last.
			displayPump = new PumpQueue();
			
			displayPump.Delay = 0.25f;

			if(TrophyRoot != null)
			{
				if (result.AttackerTrophyDelta != 0) {
					displayPump.AddShow( TrophyRoot );
					displayPump.AddPause( 0.2f );
				}
			}

			if(CoinRoot != null)
			{
				displayPump.AddShow( this.CoinRoot );
				
				displayPump.AddPause( 0.2f );
			}

			if(MaterialRoot != null)
			{
				displayPump.AddShow( this.MaterialRoot );
				
				displayPump.AddPause( 0.2f );
			}
			
			displayPump.AddPause( 0.05f );
			
			
			this.displayPump.AddCallback( StopRecording, null );

			displayPump.AddShow( DoneButton );
			
			displayPump.AddPause( 0.65f );
		} 
		else
		{
            // Random.Range with int arguments excludes its upper bound, so the tip key ends in a
            // number from 1 to 9.
            TipLabel.text = JB.Loc("defeat_tip_" + UnityEngine.Random.Range( 1, 10 ) );
			
			if( !string.IsNullOrEmpty( ServiceLocator.PvpManager.CombatEntityTemplateId ) )
			{
				ServiceLocator.Stats.Count( "pve", "loss", ServiceLocator.PvpManager.AttackerPower.ToString(), ServiceLocator.PvpManager.DefenderPower.ToString(), ServiceLocator.PvpManager.CombatEntityTemplateId, ServiceLocator.PvpManager.AreHeroesFullyStaffed.ToString(), ServiceLocator.PvpManager.AreUnitsFullyStaffed.ToString() );
			}
			else
			{
				ServiceLocator.AchievementManager.UpdateAchievementProgress( AchievementManager.PVP_MATCH, 1, 0 );	
				
				GameState.Player.incrementCounter( "PVPAttackLoss" );
				
				ServiceLocator.Stats.Count( "pvp", "attack_loss", ServiceLocator.PvpManager.AttackerPower.ToString(), ServiceLocator.PvpManager.DefenderPower.ToString() );
				
				ServiceLocator.Stats.Count( "pvp", "attack_loss_" + GameState.Player.GuildhallLevel.ToString(), ServiceLocator.PvpManager.AttackerPower.ToString(), ServiceLocator.PvpManager.DefenderPower.ToString() );
			}
			
			ServiceLocator.SoundManager.PlayClip( "UI_CombatDefeat" );
			
			if( TauntLabel != null )
			{
				TauntLabel.text = JB.LocWithParams( "taunt_select_title", Hash.Create( "screenName", ServiceLocator.PvpManager.OpponentPlayer.ScreenName ) );
			}
		}
		
		// Every PvP result, win or loss, marks the PvP leaderboard dirty; PvE results leave it
		// unchanged.
		if(string.IsNullOrEmpty( ServiceLocator.PvpManager.CombatEntityTemplateId ))
		{
			ServiceLocator.PvpManager.LeaderboardDirty = true;
		}

		// The delta is printed with plain ToString, so a negative change keeps its minus sign and
		// gets no grouping.
		if(result.AttackerTrophyDelta != 0 && TrophyAmountLabel != null) {
			TrophyAmountLabel.text = result.AttackerTrophyDelta.ToString();
		}
		ServiceLocator.UIManager.OnPopupReady( this );
	}
    
	public void StopRecording() 
	{
		ServiceLocator.RecordingManager.StopRecording();
    }
	
	/// <summary>
	/// Returns true when it opened the delete/save prompt; both choices re-enter OnDoneClick after
	/// handling the recording.
	/// </summary>
	public bool ShareVideoIfAppropriate()
	{
		if( ServiceLocator.RecordingManager.HasPendingRecordingAvailable )
		{
			OneButtonPopup window = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>( "DefaultPopup" );

			window.Setup2Buttons( JB.Loc("record_complete_title"), JB.Loc("record_complete_body"), "delete", "save", this, "OnVideoCancelled", "OnVideoShared" );
			
			return true;
		}
		
		return false;
	}
	
	public void OnVideoCancelled()
	{
		ServiceLocator.RecordingManager.FlushPendingVideo();
		
		OnDoneClick();
	}

	public void OnVideoShared()
	{
		ServiceLocator.RecordingManager.PromptShare();
		
		OnDoneClick();
	}

	public override void OnOpen() 
	{
		if( displayPump != null )
		{
			displayPump.Start();
		}
		else
		{
			StopRecording();
		}
	}
	
	public void OnDoneClick() 
	{
		// While the prompt is open, closing waits for the player's choice in it.
		if( ShareVideoIfAppropriate() )
		{
			return;
		}
		
		if( !string.IsNullOrEmpty( tauntId ) )
		{
			ServiceLocator.PvpManager.SendTaunt( tauntId, ServiceLocator.PvpManager.OpponentId );
		}
		
		ServiceLocator.PvpManager.ExitCombat();
		
		if( GodRays != null )
		{
			GodRays.SetActive( false );
		}

		TweenStyle = OpenTween.FadeIn;
		
		Close();
	}
	
    public void OnTauntClick()
	{
        TauntPopup window = ServiceLocator.UIManager.OpenPopupImmediate<TauntPopup>("TauntPopup");
        
        window.Setup( new OnTauntSelected(this.OnTauntSelected) );
    }
	
	/// <summary>
	/// A null or empty id clears any taunt and shows the "no taunt" text; in both cases the taunt
	/// picker popup is closed.
	/// </summary>
	public void OnTauntSelected( string tauntId )
	{
		this.tauntId = tauntId;

		if( !string.IsNullOrEmpty( tauntId ) )
		{
			TauntLabel.text = JB.Loc( "taunt_sending_message" ) + "\n" + '"' + JB.Loc( tauntId ) + '"';
		}
		else
		{
			TauntLabel.text = JB.Loc( "no_taunt" );
		}

        ServiceLocator.UIManager.CloseCurrentPopup();
	}
	
	public void CleanUp()
	{
		
	}

    /// <summary>
    /// Overridden with an empty body, so an escape intent leaves this popup open.
    /// </summary>
    public override void HandleEscapeIntent()
    {
    }
	
	public void ShowDoneButton()
	{
		DoneButton.SetActive( true );

	}

	/// <summary>
	/// Interceptor clicks are ignored until the Done button is active, which happens only at the
	/// end of the reveal.
	/// </summary>
	public override void OnInterceptorClick()
	{
		if (DoneButton != null && DoneButton.activeSelf) 
		{
			base.OnInterceptorClick();
		}
	}
}
