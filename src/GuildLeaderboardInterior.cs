/*
 * Shows the guild leaderboard as a scrolling grid of GuildLeaderboardItem rows built from the
 * guild service's cached top list. When the player's guild is not in that list, a divider and the
 * neighbouring guilds are added below it. On becoming visible, the screen reloads through a
 * transaction if the cache is marked dirty or is older than 300 seconds; otherwise it renders at
 * once. Tapping a row fills a GuildViewInterior that is created on first use, slides this panel
 * aside, hides the rows and starts the roster load when the slide ends, and the back action
 * reverses all of this.
 */
using UnityEngine;
using Hashtable = System.Collections.Hashtable;
using System.Collections.Generic;

public class GuildLeaderboardInterior : IGuildInterior
{
	public UIGrid ScrollPanel;
	public GameObject ScrollRoot;
	public GameObject DetailsContainerGO;
	public GameObject LoadingLabel;
	
	public List<GameObject> CurrentResults = new List<GameObject>();
	public GuildViewInterior ViewInterior;
	
	public GuildDigest GuildBeingViewed;

	public virtual void Setup (GuildManagementPopup parent)
	{
		base.Setup(parent);
		DoLocalize();
	}
	
	public override void OnBecameVisible ()
	{
		// LastLeaderBoardLoadedTime is compared in seconds. For example, a load at 1000 s with
		// server time now at 1301 s gives 1300 < 1301, so the list reloads.
		if (ServiceLocator.Guilds.MemberLeaderboardDirty || 
		    ServiceLocator.Guilds.LastLeaderBoardLoadedTime + 300 < ServiceLocator.time.projectedServerTimeInMilliseconds/1000d) {
			GuildGetLeaderboardTransaction leaderboardXact = new GuildGetLeaderboardTransaction(GameState.Player.Guild.GuildId);
			leaderboardXact.SuccessCallback = OnGetGuildData;
			leaderboardXact.queue();
		} else {
			RenderGuilds();
		}
	}
	
	public void DoLocalize()
	{
	}
	
	public void OnPlayerClicked(GuildMember member)
	{
		GuildMemberDetails playerDetails = ServiceLocator.UIManager.OpenPopupImmediate<GuildMemberDetails>("GuildPlayerDetailsInterior", true, false);
		bool selfAction = false;
		// Member actions count as the player's own only when the guild being viewed is the
		// player's guild, and GuildBeingViewed is set when a row is tapped.
		if (GameState.Player.Guild != null && GuildBeingViewed.GuildId == GameState.Player.Guild.GuildId) {
			selfAction = true;
		}
		playerDetails.Setup(member, selfAction, OnMemberActionTaken);
	}
	
	public void OnMemberActionTaken()
	{

	}
	
	public void TapContentsOff()
	{
		foreach (GameObject item in CurrentResults)
		{
			item.SetActive(false);	
		}
	}
	
	public void TapContentsOn()
	{
		foreach (GameObject item in CurrentResults)
		{
			item.SetActive(true);	
		}
		TweenUtil.FadeIn(ScrollRoot, 0.15f, 0);
	}
	
	public void OnGetGuildData(BaseTransaction xact)
	{
		RenderGuilds();
	}
	
	public void RenderGuilds()
	{
		LoadingLabel.gameObject.SetActive(false);

		// Earlier rows are destroyed and the list is replaced so that repeated renders do not
		// stack rows.
		if (CurrentResults != null) {
			foreach (GameObject item in CurrentResults)
			{
				DestroyImmediate(item);	
			}
		}
		CurrentResults = new List<GameObject>();
		
		bool playerGuildFound = false;
		
		for (int i = 0; i < ServiceLocator.Guilds.LeaderboardTop.Count; ++i)
		{
			GuildDigest digest = ServiceLocator.Guilds.LeaderboardTop[i];
			if (digest.GuildId == GameState.Player.Guild.GuildId) {
				playerGuildFound = true;
			}
			
			GameObject item = ServiceLocator.ResourceCache.FetchPrefabFromDisk("GuildLeaderboardItem");
			CurrentResults.Add(item);
			// The rank passed is the row's zero-based index in the top list.
			item.GetComponent<GuildLeaderboardItem>().Setup(digest, i, OnGuildListItemClicked);
			
			ScrollPanel.AddChild(item.transform);
			item.transform.localScale = Vector3.one;
			item.transform.localPosition = Vector3.zero;
		}
		
		// The divider is added to CurrentResults, so later renders and the tap on/off toggles
		// handle it like the rows.
		if (!playerGuildFound) {
			GameObject divider = ServiceLocator.ResourceCache.FetchPrefabFromDisk("LeaderboardDivider");
			CurrentResults.Add(divider);
			ScrollPanel.AddChild(divider.transform);
			divider.transform.localScale = Vector3.one;
			divider.transform.localPosition = Vector3.zero;
			
			for (int j = 0; j < ServiceLocator.Guilds.LeaderboardNeighbors.Count; ++j)
			{
				GuildDigest digest = ServiceLocator.Guilds.LeaderboardNeighbors[j];
				GameObject item = ServiceLocator.ResourceCache.FetchPrefabFromDisk("GuildLeaderboardItem");
				CurrentResults.Add(item);
				// Neighbour ranks continue from TopNeighborRank. With a TopNeighborRank of 40, the
				// first neighbour gets rank 40, which the row shows as 41.
				item.GetComponent<GuildLeaderboardItem>().Setup(digest, j+ServiceLocator.Guilds.TopNeighborRank, OnGuildListItemClicked);
				
				ScrollPanel.AddChild(item.transform);
				item.transform.localScale = Vector3.one;
				item.transform.localPosition = Vector3.zero;
			}

		}
		
		// Reposition lays out all the rows added above in the grid.
		ScrollPanel.Reposition();
	}
	
	public void OnGuildListItemClicked (GuildLeaderboardItem item)
	{
		if (ViewInterior == null) {
			GameObject viewInterior = ServiceLocator.ResourceCache.FetchPrefabFromDisk("GuildDetailsPreviewInterior");
			ViewInterior = viewInterior.GetComponent<GuildViewInterior>();
			
			DetailsContainerGO.AddChild(viewInterior);
			viewInterior.transform.localScale = Vector3.one;
			viewInterior.transform.localPosition = Vector3.zero;
		}				
		
		ViewInterior.Setup (item.Digest, OnDetailsBackClicked, null, OnPlayerClicked);
		GuildBeingViewed = item.Digest;
		
		Hashtable args = new Hashtable();
		args["position"]=new Vector3(-970, 0, -1);
		args["time"]=0.5f;
		args["isLocal"]=true;
		args["easetype"]=iTween.EaseType.easeInQuint;
		// iTween calls BeginLoadingGuildRoster on this object by name when the slide finishes, so
		// renaming that method stops the roster load.
		args["onComplete"]="BeginLoadingGuildRoster";	
		// The rows are turned off after 0.5 s, the length of the slide.
		ServiceLocator.CoroutineEngine.SetTimeout(0.5f, TapContentsOff);
		iTween.MoveTo(gameObject,args);
	}
	
	public void BeginLoadingGuildRoster() {
		ViewInterior.BeginGuildLoad();
	}
	
	public void OnDetailsBackClicked()
	{
		Hashtable args = new Hashtable();
		args["position"]=Vector3.zero;
		args["time"]=0.5f;
		args["isLocal"]=true;
		args["easetype"]=iTween.EaseType.easeInQuint;
		iTween.MoveTo(gameObject,args);
		// The scroll panel is made fully transparent so that TapContentsOn's fade-in, run after
		// the 0.5 s slide, starts from invisible.
		ScrollRoot.GetComponent<UIPanel>().alpha = 0;
		ServiceLocator.CoroutineEngine.SetTimeout(0.5f, TapContentsOn);
	}
}
