/*
 * Fills an event popup from the event's entity template. Init reads its EventComponent once to set
 * titles, texts, banners, the prize header and the deep-link and join-guild buttons, then either
 * queues a leaderboard fetch or renders the cached scores at once. RenderLeaderboard builds rows
 * from the top list and, when the player ranks past it, adds a divider and neighbour rows.
 * FixedUpdate limits UpdateTickers to about once a second; that call refreshes the countdown and
 * switches to the finished layout through SetupEventOver. The isOver and isPayingOut flags are
 * shared by these methods so that each switch happens once.
 */
using UnityEngine;
using System.Collections.Generic;

public class EventLeaderboardPopup : PopupBehavior {
	
	// Template ID for this specfic event
	protected string eventEntityTemplateId;
	
	// Labels
	public UILabel TitleLabel;
	public UILabel DurationTimer;
	public UILabel LeaderboardLabel;

	// Guild specific
	public GameObject GuildBannerRoot;
	
	// Leaderboard
	public UIGrid ScrollPanel;
	public UILabel LoadingLabel;
	public GameObject ScrollRoot;
	
	// LTO
	public UISprite UpsellRoot;
	public GameObject[] UpsellItemContainers;
	public UILabel[] UpsellItemNames;
	public UILabel UpsellPrice;
	public UILabel UpsellSlashPrice;

	// Event Description
	public GameObject EventBannerContainer;
	public GameObject DeepLinkButton;
	public UILabel EventDescription;
	public UILabel EventSubDescription;
	public UISprite EventDeepLinkIcon;
	public UILabel EventDeepLinkLabel;

	// Join guild button
	public GameObject JoinGuildButton;
	public UILabel JoinGuildLabel;

	// Prizes
	public UILabel PrizeHeader;
	public GameObject PrizeHeaderBanner;
	public GameObject PrizeContainer;
	public UILabel PrizeBannerLabel;

	// Client side state trackers
	private bool isOver;
	/// <summary>
	/// Set here or in SetupEventOver once the manager reports a payout; while it is true,
	/// UpdateTickers stops asking IsEventPayingOut.
	/// </summary>
	private bool isPayingOut;
	private bool isGuildEvent;
	
	/// <summary>
	/// Expects the name of a template that has an EventComponent and an AssetComponent, and whose
	/// ChaseEntity names an existing template; these lookups are used without null checks. Other
	/// handlers read eventEntityTemplateId, so Init must run first.
	/// </summary>
	public void Init(string eventETID) {
		eventEntityTemplateId = eventETID;

		GameObject eventEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(eventEntityTemplateId);
		EventComponent eventComp = eventEntityTemplate.GetComponent<EventComponent>();

		// Cached because RenderLeaderboard and SetupEventOver use it to switch from the player
		// score key to the guild score key.
		this.isGuildEvent = eventComp.IsGuildEvent;

		// Title
		TitleLabel.text = string.IsNullOrEmpty(eventComp.EventTitleOverride) ? JB.Loc(eventEntityTemplateId + "_title") : eventComp.EventTitleOverride;
		
		// Loading
		LoadingLabel.text = JB.Loc("pvp_leaderboard_loading");

		// Guild 
		if(this.isGuildEvent && GameState.Player.Guild != null) {
			// The sigil is drawn only when the player is in a guild; a guild event with no guild
			// gets the join button further down.
			GuildSigil.Render(GuildBannerRoot, GameState.Player.Guild);
		}
		
		// LTO
		if(string.IsNullOrEmpty(eventComp.LTOPackage)) {
			// Zeroes the height and both anchor offsets as well as disabling the sprite, so the
			// upsell area is collapsed and not just hidden.
			this.UpsellRoot.height = 0;
			this.UpsellRoot.bottomAnchor.absolute = 0;
			this.UpsellRoot.topAnchor.absolute = 0;
			this.UpsellRoot.enabled = false;
			this.UpsellRoot.gameObject.SetActive(false);
		}
		else {

		}

		// Banner and Description
		ServiceLocator.ResourceCache.Create(eventEntityTemplate.GetComponent<AssetComponent>().Profile, EventBannerContainer, delegate(GameObject go) {
			// Runs when the profile asset is ready; resetting position and scale puts it at the
			// container origin at prefab size.
			EventBannerContainer.AddChild(go);
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
		}, false);

		// An empty override falls back to the key built from the template id plus "_desc"; the
		// same pattern holds for the title and the sub-description.
		this.EventDescription.text = string.IsNullOrEmpty(eventComp.DescribeTextOverride) ? JB.Loc(eventEntityTemplateId + "_desc") : eventComp.DescribeTextOverride;
		this.EventSubDescription.text = string.IsNullOrEmpty(eventComp.DescribeSubTextOverride) ? JB.Loc(eventEntityTemplateId + "_subdesc") : eventComp.DescribeSubTextOverride;
		
		//Leaderboard
		this.LeaderboardLabel.text = JB.Loc("leaderboard");

		if(this.isGuildEvent) {
			if(GameState.Player.Guild == null) {
				// Replaces the sub-description set just above, so a guild event seen without a
				// guild explains that instead.
				EventSubDescription.text = JB.Loc("guild_event_no_guild");
			}

			this.LeaderboardLabel.text = JB.Loc("guild_leaderboard");
		}

		// Prize Banner
		if(!JB.HasKey(eventEntityTemplateId + "_prizebanner") && string.IsNullOrEmpty(eventComp.PrizeBannerLabel))  {
			// The banner's parent is hidden only when there is neither a localisation key nor an
			// override; if both exist, the override wins.
			PrizeBannerLabel.transform.parent.gameObject.SetActive(false);
		} else {
			PrizeBannerLabel.text = string.IsNullOrEmpty(eventComp.PrizeBannerLabel) ? JB.Loc(eventEntityTemplateId + "_prizebanner") : eventComp.PrizeBannerLabel;
		}
		
		// Deep Link
		if(string.IsNullOrEmpty(eventComp.DeepLink)) {
			DeepLinkButton.SetActive(false);
		} else {
			this.EventDeepLinkLabel.text = string.IsNullOrEmpty(eventComp.DeepLinkTextOverride) ? JB.Loc(eventEntityTemplateId + "_subdesc") : eventComp.DeepLinkTextOverride;
			this.EventDeepLinkIcon.spriteName = eventComp.DeepLinkIconName;

			// Icons whose names contain "PVP" keep the prefab's button sprites, and any other icon
			// switches the background, normal and pressed sprites to the green set.
			// DeepLinkIconName must not be null here.
			if(!eventComp.DeepLinkIconName.Contains("PVP")) {
				UIButton btn = this.DeepLinkButton.GetComponentInChildren<UIButton>();
				btn.gameObject.GetComponent<UISprite>().spriteName = "Green@button";
				btn.normalSprite = "Green@button";
				btn.pressedSprite = "Green@button.pressed";	
			}		
		}

		// Guild Event Handling
		if(this.isGuildEvent && GameState.Player.Guild == null) {
			// This runs after the deep-link block, so a player with no guild sees the join button
			// in its place even when a deep link is set.
			DeepLinkButton.SetActive(false);

			JoinGuildButton.SetActive(true);
			JoinGuildLabel.text = JB.Loc("join_a_guild");
		}
		else {
			JoinGuildButton.SetActive(false);
		}
		
		// Prize Header
		GameObject EventEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(eventComp.ChaseEntity);
		// A chase template with a non-empty StatisticsComponent.Class is shown at once as a hero
		// portrait; any other template shows its icon, which is loaded through the resource cache
		// callback. Both are set to depth 4.
		if(GameObjectExtensions.HasComponent<StatisticsComponent>(EventEntityTemplate) && !string.IsNullOrEmpty(EventEntityTemplate.GetComponent<StatisticsComponent>().Class)) {
			GameObject portraitObj = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroPortrait");
			HeroPortrait portrait = portraitObj.GetComponent<HeroPortrait>();
			portrait.Depth = 4;
			portrait.InitWithStatsComp(EventEntityTemplate.GetComponent<StatisticsComponent>(), false);
			
			PrizeContainer.AddChild(portraitObj);
			portraitObj.transform.localPosition = Vector3.zero;
			portraitObj.transform.localScale = Vector3.one;	
		}
		else {
			ServiceLocator.ResourceCache.Create(EventEntityTemplate.GetComponent<AssetComponent>().Icon, PrizeContainer, delegate(GameObject go) {
				PrizeContainer.AddChild(go);
				go.GetComponent<UIWidget>().depth = 4;
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
			}, false);
		}

		// The promo banner is optional and is added only when the asset path is set.
		if(!string.IsNullOrEmpty(eventEntityTemplate.GetComponent<AssetComponent>().Promo)) {
			ServiceLocator.ResourceCache.Create(eventEntityTemplate.GetComponent<AssetComponent>().Promo, PrizeHeaderBanner, delegate(GameObject go) {
				PrizeHeaderBanner.AddChild(go);
				go.GetComponent<UIWidget>().depth = 4;
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
			}, false);
		}
		
		
		// Leaderboard Population
		if(ServiceLocator.EventManager.NeedToLoadLeaderboard) {
			// Clears the dirty flag before the request goes out. Only the success callback hides
			// the loading label and renders rows.
			ServiceLocator.EventManager.LeaderboardDirty = false;
			LoadingLabel.gameObject.SetActive(true);
			LoadingLabel.text = JB.Loc("pvp_leaderboard_loading");
			
			ROGetEventLeaderboardTransaction frTransaction = new ROGetEventLeaderboardTransaction();
			frTransaction.SuccessCallback = delegate(BaseTransaction transaction) {
				LoadingLabel.gameObject.SetActive(false);
				RenderLeaderboard();
			};
			frTransaction.queue();
		}
		else {
			// Data already held by the manager is drawn without a request.
			RenderLeaderboard();
		}
		
		// Update tickers once, check to see if event is over already
		FixedUpdate();

		// Top level analytics 
		if(isOver) ServiceLocator.Stats.Count("Events.Open", "Complete", eventEntityTemplateId);
		else ServiceLocator.Stats.Count("Events.Open", "Active", eventEntityTemplateId);
		
		// Runs right after the request is queued, so the popup can be reported ready before
		// leaderboard rows exist.
		ServiceLocator.UIManager.OnPopupReady(this);
	}
	
	/// <summary>
	/// Puts the popup into its finished form. UpdateTickers may call it both when time runs out and
	/// when payout begins, and each step just overwrites widget state, so a repeat call is
	/// harmless.
	/// </summary>
	public void SetupEventOver() {
		// Skip LTO
		this.UpsellRoot.height = 0;
		this.UpsellRoot.enabled = false;
		this.UpsellRoot.gameObject.SetActive(false);
		
		// Cannot deep link
		this.DeepLinkButton.SetActive(false);
		
		// Clear Prize Header
		this.PrizeHeader.text = string.Empty;
		
		// Text Changes
		string playScoresKey = ServiceLocator.EventManager.GetEventPlayerKey(eventEntityTemplateId);
		if(this.isGuildEvent) playScoresKey = ServiceLocator.EventManager.GetEventGuildKey(eventEntityTemplateId);
		// The manager's rank plus 1 is the position shown, e.g. 0 becomes 1. "N0" adds group
		// separators, such as "1,234" in an English culture.
		int playerRank = ServiceLocator.EventManager.GetPlayerRankInEvent(playScoresKey) + 1;
		long playerScore = ServiceLocator.EventManager.GetPlayerScoreInEvent(playScoresKey);
		
		// While the manager does not report a payout, the "paying" texts are shown. Once it does,
		// isPayingOut is set, and the text depends on whether the player scored above zero.
		if(!ServiceLocator.EventManager.IsEventPayingOut(eventEntityTemplateId)) {
			this.EventDescription.text = JB.Loc("event_paying_desc");
			this.EventSubDescription.text = JB.Loc("event_paying_subdesc");
		}
		else {
			isPayingOut = true;
			
			if(playerScore > 0) {
				this.EventDescription.text = JB.Loc("event_over_desc");
				this.EventSubDescription.text = JB.LocWithParams("event_over_subdesc", Hash.Create("position", playerRank.ToString("N0")));	
			}
			else {
				this.EventDescription.text = JB.Loc("event_over_desc_zero");
				this.EventSubDescription.text = JB.Loc("event_over_subdesc_zero");	
			}
		}

		this.LeaderboardLabel.text = JB.Loc("event_over_leaderboard");
		
		// Clear timer
		this.DurationTimer.text = string.Empty;
	}
	
	/// <summary>
	/// Looks the template up again when clicked and passes DeepLink to the hook manager; an empty
	/// link does nothing.
	/// </summary>
	public void RunDeepLink() {
		GameObject eventEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(eventEntityTemplateId);
		EventComponent eventComp = eventEntityTemplate.GetComponent<EventComponent>();
		
		if(!string.IsNullOrEmpty(eventComp.DeepLink)) {
			ServiceLocator.UIHookManager.QueueHooks(eventComp.DeepLink, true);
		}
	}
	
	/// <summary>
	/// Opens guild management and closes this popup only when the player may join; otherwise it
	/// shows the "need_embassy" error and stays open.
	/// </summary>
	public void OnJoinGuildClick() {
		if(GameState.Player.CanJoinGuild) {
			GuildManagementPopup popup = ServiceLocator.UIManager.QueuePopup<GuildManagementPopup>("GuildPopup", true, true);
			popup.Setup (string.Empty);
			
			Close();
		} else {
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("need_embassy"), FlyupTextBehavior.ERROR);
		}
	}
	
	/// <summary>
	/// The analytics label follows isOver, so prize views are split into active and complete.
	/// </summary>
	public void ShowPrize() {
		if(isOver) ServiceLocator.Stats.Count("Events.ViewPrizes", "Complete", eventEntityTemplateId);
		else ServiceLocator.Stats.Count("Events.ViewPrizes", "Active", eventEntityTemplateId);
		
		EventPrizePopup popup = ServiceLocator.UIManager.OpenPopupImmediate<EventPrizePopup>("EventPrizesPopup", true, true);
		popup.Init(eventEntityTemplateId);
	}

	// Tickers
	private double nextUpdateQuestTime;
	/// <summary>
	/// Lets UpdateTickers run at most once per second of client time. nextUpdateQuestTime starts at
	/// 0, so the call from Init runs at once for any positive clock.
	/// </summary>
	public void FixedUpdate() {
		if(ServiceLocator.time.clientAbsoluteTimeInSeconds > this.nextUpdateQuestTime) {
			nextUpdateQuestTime = ServiceLocator.time.clientAbsoluteTimeInSeconds + 1;
			UpdateTickers();
		}
	}
	
	protected void UpdateTickers() {
		GameObject eventEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(eventEntityTemplateId);
		EventComponent eventComp = eventEntityTemplate.GetComponent<EventComponent>();
		
		// Event is not over yet
		if(!isOver) {
			// EventEndTime is in seconds, so the server time in milliseconds is divided by 1000.
			// For example, an end of 1000 and a server time of 940000 ms leave 60 s.
			double diffSecs = eventComp.EventEndTime - (ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0);
			
			if(diffSecs > 0) {
				this.DurationTimer.text = JB.LocWithParams("event_ends_in", Hash.Create("time", Util.FormatTime(diffSecs)));
			}
			else {
				// isOver is never reset, so the countdown stops for good.
				isOver = true;
				SetupEventOver();
			}
		} 
		
		// Checked apart from isOver, so a payout reported while the timer still runs also switches
		// to the finished layout.
		if(!isPayingOut) {
			// Event is done, but payout is not finished yet
			if(ServiceLocator.EventManager.IsEventPayingOut(eventEntityTemplateId)) {
				isPayingOut = true;
				SetupEventOver();
			}
		}
	}
	
	/// <summary>
	/// Only appends rows to ScrollPanel and does not remove earlier ones.
	/// </summary>
	public void RenderLeaderboard() {
		string playScoresKey = ServiceLocator.EventManager.GetEventPlayerKey(eventEntityTemplateId);
		if(this.isGuildEvent) playScoresKey = ServiceLocator.EventManager.GetEventGuildKey(eventEntityTemplateId);

		List<LeaderboardData> topLB = ServiceLocator.EventManager.GetEventTopLB(playScoresKey);
		bool isEmpty = true;
		
		// A null top list counts as empty; the message is set but the label's active state is left
		// as it is.
		if(topLB == null) {
			LoadingLabel.text = JB.Loc("event_lb_empty");
			return;
		}
		
		int renderPosition = 0;
		// Only entries holding this key with a positive score get a row. renderPosition counts
		// rendered rows, so scores [50, 0, 30] are shown at positions 0 and 1.
		for(int i=0;i<topLB.Count;i++) {
			if(topLB[i].EventScores.ContainsKey(playScoresKey)) {
				if(topLB[i].EventScores[playScoresKey] > 0) {
					isEmpty = false;
					
					GameObject leaderboardDisplay = null;
					
					// Check if the lb item is either a Player or Guild
					if(topLB[i].PlayerSocial != null) {
						leaderboardDisplay = ServiceLocator.ResourceCache.FetchPrefabFromDisk("EventLeaderboardItem");
						leaderboardDisplay.GetComponent<EventLeaderboardEntry>().Setup(renderPosition, eventEntityTemplateId, topLB[i].PlayerSocial);	
					}
					else if(topLB[i].GuildDigest != null) {
						leaderboardDisplay = ServiceLocator.ResourceCache.FetchPrefabFromDisk("EventGuildLeaderboardItem");
						leaderboardDisplay.GetComponent<EventGuildLeaderboardEntry>().Setup(renderPosition, eventEntityTemplateId, topLB[i].GuildDigest);
					}
					
					
					ScrollPanel.AddChild(leaderboardDisplay.transform);
					leaderboardDisplay.transform.localScale = Vector3.one;
					leaderboardDisplay.transform.localPosition = Vector3.zero;
					
					renderPosition++;
				}
			}
		}
		
		List<LeaderboardData> neighborLB = ServiceLocator.EventManager.GetEventNeighborLB(playScoresKey);
		// Neighbour rows appear only when the player's 1-based rank lies past the top list, e.g.
		// 10 top entries and rank index 14 give 15 > 10.
		if(neighborLB != null && ServiceLocator.EventManager.GetPlayerRankInEvent(playScoresKey) + 1 > topLB.Count) {
			GameObject leaderboardDisplay = ServiceLocator.ResourceCache.FetchPrefabFromDisk("EventLeaderboardDivider");
			
			ScrollPanel.AddChild(leaderboardDisplay.transform);
			leaderboardDisplay.transform.localScale = Vector3.one;
			leaderboardDisplay.transform.localPosition = Vector3.zero;
			
			int neighborRank = ServiceLocator.EventManager.GetEventNeighborRank(playScoresKey);
			
			// neighborRank is the rank of neighborLB[0], counted like renderPosition. With 10 top
			// rows and neighborRank 8, renderOffset starts at 2, and entries 0 and 1 fail the
			// check below (9 and 10 are not > 10). Entry 2 is then set up at 2 + 8 = 10, right
			// after the top list.
			int renderOffset = Mathf.Max(0, topLB.Count - neighborRank);
			for(int i=0;i<neighborLB.Count;i++) {
				if(((i + neighborRank + 1) > (topLB.Count))
					&& (neighborLB[i].EventScores.ContainsKey(playScoresKey))) {
					if(neighborLB[i].EventScores[playScoresKey] > 0) {
						isEmpty = false;
						
						GameObject leaderboardDisplay2 = null;
						
						// Check if the lb item is either a Player or Guild
						if(neighborLB[i].PlayerSocial != null) {
							leaderboardDisplay2 = ServiceLocator.ResourceCache.FetchPrefabFromDisk("EventLeaderboardItem");
							leaderboardDisplay2.GetComponent<EventLeaderboardEntry>().Setup(renderOffset + neighborRank, eventEntityTemplateId, neighborLB[i].PlayerSocial);	
						}
						else if(neighborLB[i].GuildDigest != null) {
							leaderboardDisplay2 = ServiceLocator.ResourceCache.FetchPrefabFromDisk("EventGuildLeaderboardItem");
							leaderboardDisplay2.GetComponent<EventGuildLeaderboardEntry>().Setup(renderOffset + neighborRank, eventEntityTemplateId, neighborLB[i].GuildDigest);
						}
						
						ScrollPanel.AddChild(leaderboardDisplay2.transform);
						leaderboardDisplay2.transform.localScale = Vector3.one;
						leaderboardDisplay2.transform.localPosition = Vector3.zero;
						
						// Counts only rendered rows, so later neighbours keep consecutive
						// positions.
						renderOffset++;
					}
				}
			}
		}
		
		// isEmpty stays true unless either loop rendered a positive score.
		if(isEmpty) {
			LoadingLabel.gameObject.SetActive(true);
			LoadingLabel.text = JB.Loc("event_lb_empty");
		}
		else {
			LoadingLabel.gameObject.SetActive(false);
			// The grid is repositioned and faded in 0.1 s later, not in the same call that added
			// the rows.
			ServiceLocator.CoroutineEngine.SetTimeout(0.1f, delegate() { 
				ScrollPanel.Reposition();	
				TweenUtil.FadeIn(ScrollRoot, delay: 0);
			});	
		}
	}
}
