/*
 * Drives a leaderboard popup that lists either the PvP player ranking or the guild ranking in one
 * scrollable grid. Each load path first clears the grid. It then either queues a server
 * transaction, whose success callback renders the list, or renders at once from data cached by the
 * PvP manager or the guild service. A render builds rows from the top list. If the local player or
 * guild lies outside that list, it also adds a divider and the entries ranked around them. OnOpen
 * records the scroll root's starting position, and every render restores it before the rows fade
 * in.
 */
using System;

using UnityEngine;

public class PvpLeaderboardPopup : PopupBehavior 
{
	public UILabel LoadingLabel;
	
	public UILabel PlatformLBLabel;
	
	public UnityEngine.GameObject AppleIcon;
	
	public UnityEngine.GameObject GPGSIcon;
	
	public UnityEngine.GameObject ScrollRoot;

	public UIGrid ScrollPanel;
	
	/// <summary>
	/// Captured in OnOpen; both render methods move the scroll root back to this position so a new
	/// list starts unscrolled.
	/// </summary>
	protected Vector3 initialRootPos;
	
	/// <summary>
	/// Shows the loading label early when a fetch will be needed, sets the platform label and
	/// icons, then tells the UI manager the popup is ready.
	/// </summary>
	public void Setup() 
	{   
		
		if( ServiceLocator.PvpManager.NeedToLoadLeaderboard )
		{
			LoadingLabel.gameObject.SetActive( true );
			
			LoadingLabel.text = JB.Loc( "pvp_leaderboard_loading" );
		}
		
		PlatformLBLabel.text = JB.Loc("platform_ios");
		
		AppleIcon.SetActive(true);
		GPGSIcon.SetActive(false);

		AppleIcon.SetActive(false);
		GPGSIcon.SetActive(true);
		PlatformLBLabel.text = JB.Loc("platform_android");
		
		ServiceLocator.UIManager.OnPopupReady( this );
	}
	
	/// <summary>
	/// initialRootPos has to be captured before LoadLeaderboard, because a render from cache runs
	/// synchronously and resets the scroll root to this value.
	/// </summary>
	public override void OnOpen() 
	{
		initialRootPos = ScrollRoot.transform.localPosition;
		LoadLeaderboard();
	}
	
	
	public void LoadLeaderboard()
	{
		// Old rows are destroyed before any fetch, so stale entries never show beneath the loading
		// label.
		ScrollPanel.gameObject.DestroyAllChildren();
		
		if( ServiceLocator.PvpManager.NeedToLoadLeaderboard )
		{
			LoadingLabel.gameObject.SetActive( true );
			
			LoadingLabel.text = JB.Loc( "pvp_leaderboard_loading" );
			
			// The fetch is asynchronous and OnLeaderboardLoaded renders when it succeeds; this
			// method sets only a success handler.
			ROGetPvpLeaderboardTransaction xact = new ROGetPvpLeaderboardTransaction();
			
			xact.SuccessCallback = OnLeaderboardLoaded;
			
			xact.queue();
		}
		else
		{
			LoadingLabel.gameObject.SetActive( false );
			
			RenderLeaderboard();
		}		
	}
	
	/// <summary>
	/// The existing check compares seconds: server time in milliseconds is divided by 1000. A load
	/// at 1,000 s is therefore reused until server time passes 1,300 s, unless LeaderboardDirty is
	/// set first.
	/// </summary>
	public void LoadGuildLeaderboard()
	{
		ScrollPanel.gameObject.DestroyAllChildren();
		
		// force a reload every 5 minutes
		if( ServiceLocator.Guilds.LeaderboardDirty || ( ( ServiceLocator.Guilds.LastLeaderBoardLoadedTime + 300 ) < ( ServiceLocator.time.projectedServerTimeInMilliseconds / 1000D ) ) )
		{
			LoadingLabel.gameObject.SetActive( true );
			
			LoadingLabel.text = JB.Loc( "pvp_leaderboard_loading" );
			
			// A player with no guild sends an empty guild id.
			string currGuildId = string.Empty;
			
			if( GameState.Player.Guild != null )
			{
				currGuildId = GameState.Player.Guild.GuildId;
			}
			
			GuildGetLeaderboardTransaction xact = new GuildGetLeaderboardTransaction( currGuildId );
			
			xact.SuccessCallback = OnGuildLeaderboardLoaded;
			
			xact.queue();
		}
		else
		{
			// The loading label is not hidden here because RenderGuildLeaderboard hides it itself.
			RenderGuildLeaderboard();
		}		
	}
	
	
	public void OnLeaderboardLoaded( BaseTransaction xact )
	{
		// Unity's overloaded equality makes this false once the popup's object is destroyed, so a
		// response that arrives after closing does not render into destroyed widgets.
		if( this != null )
		{
			RenderLeaderboard();
		}
	}
	
	public void OnGuildLeaderboardLoaded( BaseTransaction xact )
	{
		if( this != null )
		{
			RenderGuildLeaderboard();
		}
	}

	public void OnPlatformLBClicked() 
	{   
		
		// When the player is not signed in, this starts sign-in instead, and this method does not
		// open the leaderboard afterwards.
		if (ServiceLocator.PlatformGamingNetworkManager.IsSignedIn()) 
		{
			PlayGameServices.showLeaderboard( "YOUR_GOOGLE_PLAY_LEADERBOARD_ID" );
		} 
		else 
		{
			ServiceLocator.PlatformGamingNetworkManager.HardAuthenticate();
		}
	}
	
	public void RenderLeaderboard()
	{
		// The panel is made invisible and rows are added at zero. After a 0.1 s timeout the grid
		// positions them and the panel fades in over 0.25 s, so the rows are never seen
		// unpositioned.
		ScrollRoot.GetComponent<UIPanel>().alpha = 0;
		ScrollRoot.transform.localPosition = initialRootPos;
		LoadingLabel.gameObject.SetActive( false );
		
		
		
		for( int i = 0; i < ServiceLocator.PvpManager.LeaderboardTop.Count; i++ )
		{
			GameObject entry = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "LeaderboardItem" );
			
			// Index i is the zero-based rank, which PvpLeaderboardEntry turns into the displayed
			// one-based rank.
			entry.GetComponent<PvpLeaderboardEntry>().Setup( i, ServiceLocator.PvpManager.LeaderboardTop[i] );
			
			ScrollPanel.AddChild( entry.transform );
			
			entry.transform.localScale = Vector3.one;
			
			entry.transform.localPosition = Vector3.zero;
		}

		// With 50 top entries, a PlayerRank of 50 or more means the player is not in the top list,
		// so a divider and the neighbor rows follow it.
		if( ServiceLocator.PvpManager.PlayerRank >= ServiceLocator.PvpManager.LeaderboardTop.Count )
		{
			GameObject divider = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "LeaderboardDivider" );
			
			ScrollPanel.AddChild( divider.transform );
			
			divider.transform.localScale = Vector3.one;
			
			divider.transform.localPosition = Vector3.zero;
			
			for( int j = 0; j < ServiceLocator.PvpManager.LeaderboardNeighbors.Count; j++ )
			{
				// Neighbors whose absolute rank (j + TopNeighborRank) falls inside the top list
				// are skipped to avoid showing them twice. For example, with 50 top entries and
				// TopNeighborRank 48, j = 0 and 1 (ranks 48 and 49) are skipped and j = 2 is set
				// up as zero-based rank 50.
				if( ( j + ServiceLocator.PvpManager.TopNeighborRank ) >= ServiceLocator.PvpManager.LeaderboardTop.Count )
				{
					GameObject entry = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "LeaderboardItem" );
					
					entry.GetComponent<PvpLeaderboardEntry>().Setup( j + ServiceLocator.PvpManager.TopNeighborRank, ServiceLocator.PvpManager.LeaderboardNeighbors[j] );
					
					ScrollPanel.AddChild( entry.transform );
					
					entry.transform.localScale = Vector3.one;
					
					entry.transform.localPosition = Vector3.zero;
				}
			}
		}
		
		
		ServiceLocator.CoroutineEngine.SetTimeout( 0.1f, delegate 
		{
			ScrollPanel.Reposition();
			
			TweenUtil.FadeIn( ScrollRoot, 0.25f );
		});
	}
	
	public void RenderGuildLeaderboard()
	{
		ScrollRoot.GetComponent<UIPanel>().alpha = 0;
		ScrollRoot.transform.localPosition = initialRootPos;
		
		// This clears the grid itself, so a render reached straight from the cache path or from a
		// callback never stacks duplicate rows.
		ScrollPanel.gameObject.DestroyAllChildren();
		
		LoadingLabel.gameObject.SetActive( false );
		
		// Records whether the player's own guild appears in the top list; it stays false for a
		// player with no guild.
		bool found = false;
		
		for( int i = 0; i < ServiceLocator.Guilds.LeaderboardTop.Count; i++ )
		{
			GuildDigest guild = ServiceLocator.Guilds.LeaderboardTop[i];
			
			if( GameState.Player.Guild != null )
			{
				if( guild.GuildId == GameState.Player.Guild.GuildId )
				{
					found = true;
				}
			}
			
			GameObject entry = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "GuildLeaderboardItem" );
			
			entry.GetComponent<GuildLeaderboardItem>().Setup( guild, i, null );
			
			ScrollPanel.AddChild( entry.transform );
			
			entry.transform.localScale = Vector3.one;
			
			entry.transform.localPosition = Vector3.zero;
		}

		// Neighbors are added only for a player whose guild is missing from the top list, and
		// unlike the PvP list they are not filtered against it.
		if( !found && GameState.Player.Guild != null )
		{
			GameObject divider = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "LeaderboardDivider" );
			
			ScrollPanel.AddChild( divider.transform );
			
			divider.transform.localScale = Vector3.one;
			
			divider.transform.localPosition = Vector3.zero;
			
			for( int j = 0; j < ServiceLocator.Guilds.LeaderboardNeighbors.Count; j++ )
			{
				GuildDigest guild = ServiceLocator.Guilds.LeaderboardNeighbors[j];
				
				GameObject entry = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "GuildLeaderboardItem" );
				
				entry.GetComponent<GuildLeaderboardItem>().Setup( guild, j + ServiceLocator.Guilds.TopNeighborRank, null );
				
				ScrollPanel.AddChild( entry.transform );
				
				entry.transform.localScale = Vector3.one;
				
				entry.transform.localPosition = Vector3.zero;
			}
		}

		// Uses the same delayed reposition and fade as RenderLeaderboard.
		ServiceLocator.CoroutineEngine.SetTimeout( 0.1f, delegate 
		{
			ScrollPanel.Reposition();
			
			TweenUtil.FadeIn( ScrollRoot, 0.25f );
		});
	}
}
