/*
 * Shows the player's own guild: its details, the message of the day, the member roster and, while
 * a guild event is active, a second set of event panes with paging pips. RebuildView is the main
 * entry point. It reads the active event id and fills the labels, then starts up to two fetches,
 * one for the guild and one for the event leaderboard. The roster is built only once both fetches
 * have reported back, using two flags that the two completion methods share. Editing the guild
 * details slides this panel aside and hides the roster rows, and returning slides it back and
 * shows them again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GuildManageInterior : IGuildInterior
{
	public GameObject EditAnchorGO;

	public GuildCreateEditInterior EditInterior;

	public UILabel GuildLabel;

	public UILabel PolicyLabel;

	public UILabel RequiredHonorLabel;

	public UILabel MembersLabel;

	public UILabel TotalHonorLabel;

	public UILabel LoadingLabel;

	public UIInput MOTDInput;

	public UIGrid ScrollPanel;

	public GameObject ScrollRoot;

	public GameObject EditGuildGO;

	public GameObject EditMOTDGO;

	public GameObject BannerRoot;

	public GuildSigil Sigil;

	public UISprite Glow1;

	public UISprite Glow2;

	public GameObject GuildInfoPane;

	public GameObject GuildEventPane;

	public UILabel GuildEventTitleLabel;

	public UILabel GuildEventDescriptionLabel;

	public UILabel GuildEventScoreTitleLabel;

	public UILabel GuildEventScoreLabel;

	public UILabel GuildEventRankLabel;

	public UILabel GuildEventTimerLabel;

	public UILabel GuildEventDeepLinkLabel;

	public GameObject GuildEventIcon;

	public GameObject[] Panes;

	public GameObject NavRoot;

	public GameObject NavLeft;

	public GameObject NavRight;

	/// <summary>
	/// One pip per entry in Panes, built by SetupNav; UpdateNav indexes it in step with Panes, so
	/// it must exist before UpdateNav runs.
	/// </summary>
	protected GameObject[] pips;

	/// <summary>
	/// Index of the visible pane, kept within 0..Panes.Length-1 because UpdateNav hides each arrow
	/// that would step past an end.
	/// </summary>
	protected int CurrentNavIndex;

	protected bool Loaded;

	/// <summary>
	/// Set by OnGuildLoaded and cleared by RebuildView; the roster is built only when both this
	/// flag and eventLeaderboardLoaded are true.
	/// </summary>
	protected bool guildLoaded;

	protected bool eventLeaderboardLoaded;

	/// <summary>
	/// Null when GetActiveGuildEvent reports no event; every event-only branch in this class checks
	/// it.
	/// </summary>
	protected string ActiveGuildEventId;

	/// <summary>
	/// Roster row objects created by PopulateRoster, shown or hidden together while the edit panel
	/// slides in and out.
	/// </summary>
	protected List<GameObject> CurrentResults;

	/// <summary>
	/// MOTD text captured when editing starts, so OnMOTDSubmit can skip sending an unchanged
	/// message.
	/// </summary>
	protected string m_MotdValue = string.Empty;

	public override void Setup(GuildManagementPopup parent)
	{
		base.Setup(parent);
		RebuildView();
	}

	public override void OnBecameVisible()
	{
		if (global::ServiceLocator.Guilds.RosterDirty)
		{
			// The rebuild is handed to JB.OnFrameEnd rather than run inline; RebuildView clears
			// RosterDirty itself when it runs.
			JB.OnFrameEnd(RebuildView);
		}
		SyncGlowColor();
		MOTDInput.suppressDeselect = true;
		// Anchors the scroll panel's bottom edge to the popup with no offset, then forces the
		// anchors to update at once so the new target takes effect now.
		ScrollRoot.GetComponent<UIPanel>().bottomAnchor.target = Parent.transform;
		ScrollRoot.GetComponent<UIPanel>().bottomAnchor.absolute = 0;
		ScrollRoot.GetComponent<UIPanel>().UpdateAnchors();
	}

	public override void OnGuildDataChanged()
	{
		SyncGlowColor();
	}

	public void SyncGlowColor()
	{
		Color color = Glow2.color = ServiceLocator.Guilds.GetGlowColor();
		Glow1.color = color;
	}

	public void RebuildView()
	{
		// Both loaded flags are reset before either load starts, so a result left over from a
		// previous rebuild cannot start PopulateRoster early.
		global::ServiceLocator.Guilds.RosterDirty = false;
		guildLoaded = false;
		eventLeaderboardLoaded = false;
		DetermineState();
		DoLocalization();
		// An active event gets the paged panes. Without one, every pane, arrow and the pip row is
		// hidden and only the guild info pane is shown.
		if (ActiveGuildEventId != null)
		{
			SetupNav();
		}
		else
		{
			for (int i = 0; i < Panes.Length; i++)
			{
				Panes[i].SetActive(value: false);
			}
			NavLeft.SetActive(value: false);
			NavRight.SetActive(value: false);
			NavRoot.SetActive(value: false);
			GuildInfoPane.SetActive(value: true);
		}
		// When no fetch is needed, OnGuildLoaded runs synchronously and sets its flag, so the
		// event branch below can complete the pair within the same call.
		if (ServiceLocator.Guilds.MemberLeaderboardDirty)
		{
			LoadingLabel.gameObject.SetActive(value: true);
			ServiceLocator.Guilds.MembersDirty = false;
			GuildLoadTransaction guildLoadTransaction = new GuildLoadTransaction(GameState.Player.Guild.GuildId);
			guildLoadTransaction.queue();
			guildLoadTransaction.SuccessCallback = delegate
			{
				OnGuildLoaded();
			};
		}
		else
		{
			OnGuildLoaded();
		}
		if (ActiveGuildEventId != null && global::ServiceLocator.EventManager.NeedToLoadLeaderboard)
		{
			// Both leaderboard dirty flags are cleared before the fetch is queued.
			global::ServiceLocator.EventManager.LeaderboardDirty = (ServiceLocator.Guilds.EventLeaderboardDirty = false);
			ROGetEventLeaderboardTransaction rOGetEventLeaderboardTransaction = new ROGetEventLeaderboardTransaction();
			rOGetEventLeaderboardTransaction.queue();
			rOGetEventLeaderboardTransaction.SuccessCallback = delegate
			{
				OnEventLeaderboardLoaded();
			};
		}
		else
		{
			OnEventLeaderboardLoaded();
		}
		// The previous sigil is destroyed before a new one is rendered into BannerRoot, so
		// repeated rebuilds leave only one banner.
		if (Sigil != null)
		{
			UnityEngine.Object.Destroy(Sigil.gameObject);
		}
		Sigil = GuildSigil.Render(BannerRoot, GameState.Player.Guild);
	}

	/// <summary>
	/// One half of a join. Whichever of the two loaded callbacks runs second calls PopulateRoster,
	/// whatever order the fetches finish in.
	/// </summary>
	public void OnGuildLoaded()
	{
		guildLoaded = true;
		if (eventLeaderboardLoaded)
		{
			PopulateRoster();
		}
	}

	public void OnEventLeaderboardLoaded()
	{
		eventLeaderboardLoaded = true;
		if (guildLoaded)
		{
			PopulateRoster();
		}
	}

	public void DetermineState()
	{
		ActiveGuildEventId = ServiceLocator.EventManager.GetActiveGuildEvent();
	}

	public void DoLocalization()
	{
		GuildLabel.text = GameState.Player.Guild.GuildName;
		PolicyLabel.text = JB.LocWithParams("guild_details_policy_type", Hash.Create("policy", GameState.Player.Guild.Policy));
		MembersLabel.text = JB.LocWithParams("guild_details_members_label", Hash.Create("count", GameState.Player.Guild.Roster.Count.ToString("N0"), "capacity", GameState.Player.Guild.GetCapacity().ToString("N0")));
		TotalHonorLabel.text = JB.LocWithParams("guild_details_total_honor", Hash.Create("honor", GameState.Player.Guild.TotalTrophies.ToString("N0")));
		if (GameState.Player.Guild.RequiredTrophies > 0)
		{
			RequiredHonorLabel.text = JB.LocWithParams("guild_details_required_honor", Hash.Create("honor", GameState.Player.Guild.RequiredTrophies.ToString("N0")));
		}
		else
		{
			RequiredHonorLabel.text = JB.Loc("guild_details_required_honor_none");
		}
		// A stored MOTD is always shown. When it is empty, a plain member sees a blank field,
		// while any other role sees the text for guild_details_empty_motd.
		if (!string.IsNullOrEmpty(GameState.Player.Guild.GuildMOTD))
		{
			MOTDInput.defaultText = (MOTDInput.value = GameState.Player.Guild.GuildMOTD);
		}
		else if (GameState.Player.Guild.MyRole == "MEMBER")
		{
			MOTDInput.defaultText = (MOTDInput.value = string.Empty);
		}
		else
		{
			MOTDInput.defaultText = (MOTDInput.value = JB.Loc("guild_details_empty_motd"));
		}
		// The edit buttons are only ever hidden here, never re-enabled, so a role change needs a
		// fresh panel to bring them back.
		if (GameState.Player.Guild.MyRole == "MEMBER")
		{
			EditGuildGO.SetActive(value: false);
			EditMOTDGO.SetActive(value: false);
		}
		if (ActiveGuildEventId != null)
		{
			GameObject entityTemplateByName = global::ServiceLocator.EntityTemplates.getEntityTemplateByName(ActiveGuildEventId);
			EventComponent component = entityTemplateByName.GetComponent<EventComponent>();
			// The event component's override text wins when it is non-empty. Otherwise the key is
			// built from the event id plus "_title" or "_desc".
			GuildEventTitleLabel.text = ((!string.IsNullOrEmpty(component.EventTitleOverride)) ? component.EventTitleOverride : JB.Loc(ActiveGuildEventId + "_title"));
			GuildEventDescriptionLabel.text = ((!string.IsNullOrEmpty(component.DescribeTextOverride)) ? component.DescribeTextOverride : JB.Loc(ActiveGuildEventId + "_desc"));
			GuildEventScoreTitleLabel.text = JB.Loc("total_label");
			// Score and rank stay blank until PopulateRoster fills them from the leaderboard.
			GuildEventScoreLabel.text = string.Empty;
			GuildEventRankLabel.text = string.Empty;
			GuildEventDeepLinkLabel.text = JB.Loc("event_see_event");
			GameObject entityTemplateByName2 = global::ServiceLocator.EntityTemplates.getEntityTemplateByName(component.Resource);
			// The icon is placed under GuildEventIcon with its local position reset, unit scale
			// and widget depth 5.
			ServiceLocator.ResourceCache.Create(entityTemplateByName2.GetComponent<AssetComponent>().Icon, GuildEventIcon, delegate(GameObject go)
			{
				GuildEventIcon.AddChild(go);
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
				go.GetComponent<UIWidget>().depth = 5;
			});
		}
	}

	private void Update()
	{
		if (ActiveGuildEventId != null)
		{
			GameObject entityTemplateByName = global::ServiceLocator.EntityTemplates.getEntityTemplateByName(ActiveGuildEventId);
			// EventEndTime is compared in seconds, so the server time in milliseconds is divided
			// by 1000. For example, an end time of 1000 with a server time of 940000 ms leaves 60
			// seconds. At zero or below, the timer label is cleared.
			double num = entityTemplateByName.GetComponent<EventComponent>().EventEndTime - (double)global::ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0;
			if (num > 0.0)
			{
				GuildEventTimerLabel.text = JB.LocWithParams("event_ends_in", Hash.Create("time", Util.FormatTime(num)));
			}
			else
			{
				GuildEventTimerLabel.text = string.Empty;
			}
		}
	}

	public void ClearMemberList()
	{
		foreach (Transform child in ScrollPanel.GetChildList())
		{
			ScrollPanel.RemoveChild(child);
			// DestroyImmediate removes the row at once, not at frame end, so rows added straight
			// afterwards and the Reposition call do not also see the old rows.
			UnityEngine.Object.DestroyImmediate(child.gameObject);
		}
		CurrentResults = new List<GameObject>();
	}

	public void PopulateRoster()
	{
		LoadingLabel.gameObject.SetActive(value: false);
		ClearMemberList();
		if (ActiveGuildEventId != null)
		{
			// The reported rank is 0-based. Adding 1 gives the displayed rank, so 0 shows as 1,
			// and a reported -1 gives 0, which hides the rank label.
			int num = global::ServiceLocator.EventManager.GetPlayerRankInEvent(global::ServiceLocator.EventManager.GetEventGuildKey(ActiveGuildEventId)) + 1;
			if (num > 0)
			{
				GuildEventRankLabel.text = JB.LocWithParams("current_rank_label", Hash.Create("rank", num.ToString("N0")));
			}
			else
			{
				GuildEventRankLabel.text = string.Empty;
			}
			string eventGuildMemberKey = global::ServiceLocator.EventManager.GetEventGuildMemberKey(ActiveGuildEventId);
			List<LeaderboardData> eventTopLB = global::ServiceLocator.EventManager.GetEventTopLB(eventGuildMemberKey);
			List<GuildMember> list = new List<GuildMember>();
			int num2 = 0;
			long num3 = 0L;
			if (eventTopLB != null)
			{
				for (int i = 0; i < eventTopLB.Count; i++)
				{
					// Leaderboard entries for players who are not in this guild's MemberById are
					// skipped.
					if (!GameState.Player.Guild.MemberById.ContainsKey(eventTopLB[i].PlayerSocial.PlayerId))
					{
						continue;
					}
					// Only members with a positive score for this event get a ranked row, and
					// those scores add up to the guild total shown below. Rows follow leaderboard
					// order, and num2 is the running row index passed to each item.
					if (eventTopLB[i].EventScores.ContainsKey(eventGuildMemberKey) && eventTopLB[i].EventScores[eventGuildMemberKey] > 0)
					{
						GameObject gameObject = global::ServiceLocator.ResourceCache.FetchPrefabFromDisk("GuildPlayerEventListItem");
						CurrentResults.Add(gameObject);
						GuildMember member = GameState.Player.Guild.MemberById[eventTopLB[i].PlayerSocial.PlayerId];
						list.Add(member);
						gameObject.GetComponent<GuildMemberEventItem>().Setup(member, eventTopLB[i].PlayerSocial, num2, ActiveGuildEventId, OnPlayerClicked);
						ScrollPanel.AddChild(gameObject.transform);
						gameObject.transform.localScale = Vector3.one;
						gameObject.transform.localPosition = Vector3.zero;
						num2++;
						num3 += eventTopLB[i].EventScores[eventGuildMemberKey];
					}
				}
			}
			List<GuildMember> sortedMembers = GameState.Player.Guild.SortedMembers;
			// Every member not already given a ranked row is appended after the ranked ones, in
			// SortedMembers order, with no social data and the row index continuing from the
			// ranked rows.
			foreach (GuildMember item in sortedMembers)
			{
				if (!list.Contains(item))
				{
					GameObject gameObject2 = global::ServiceLocator.ResourceCache.FetchPrefabFromDisk("GuildPlayerEventListItem");
					CurrentResults.Add(gameObject2);
					gameObject2.GetComponent<GuildMemberEventItem>().Setup(item, null, num2, ActiveGuildEventId, OnPlayerClicked);
					ScrollPanel.AddChild(gameObject2.transform);
					gameObject2.transform.localScale = Vector3.one;
					gameObject2.transform.localPosition = Vector3.zero;
					num2++;
				}
			}
			GuildEventScoreLabel.text = num3.ToString("N0");
		}
		else
		{
			// With no event, every member gets a plain row in SortedMembers order.
			List<GuildMember> sortedMembers2 = GameState.Player.Guild.SortedMembers;
			int num4 = 0;
			foreach (GuildMember item2 in sortedMembers2)
			{
				GameObject gameObject3 = global::ServiceLocator.ResourceCache.FetchPrefabFromDisk("GuildPlayerListItem");
				CurrentResults.Add(gameObject3);
				gameObject3.GetComponent<GuildMemberItem>().Setup(item2, num4, OnPlayerClicked);
				ScrollPanel.AddChild(gameObject3.transform);
				gameObject3.transform.localScale = Vector3.one;
				gameObject3.transform.localPosition = Vector3.zero;
				num4++;
			}
		}
		// Rows are added at the origin, so Reposition lays the grid out once they are all in.
		ScrollPanel.Reposition();
	}

	public void OnPlayerClicked(GuildMember member)
	{
		GuildMemberDetails guildMemberDetails = ServiceLocator.UIManager.OpenPopupImmediate<GuildMemberDetails>("GuildPlayerDetailsInterior");
		// After an action in the member details popup, OnMemberActionTaken redraws the labels and
		// the roster from the current guild state.
		guildMemberDetails.Setup(member, isMyGuild: true, OnMemberActionTaken);
	}

	public void OnMemberActionTaken()
	{
		DoLocalization();
		PopulateRoster();
	}

	public void OnLeaveClicked()
	{
		string guildName = GameState.Player.Guild.GuildName;
		string myRole = GameState.Player.Guild.MyRole;
		// A master with other members is only told they cannot quit. A master who is the last
		// member is offered deletion. Any other role is offered leaving. The delete prompt passes
		// 5 to TimedConfirm where the leave prompt passes 3.
		if (myRole == "MASTER")
		{
			if (GameState.Player.Guild.Roster.Count > 1)
			{
				OneButtonPopup oneButtonPopup = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultNoXPopup");
				oneButtonPopup.Setup(JB.Loc("guild_cant_quit_title"), JB.Loc("guild_cant_quit_body"), "OK");
			}
			else
			{
				global::ServiceLocator.UIManager.TimedConfirm(JB.Loc("guild_delete_title"), JB.LocWithParams("guild_delete_body", Hash.Create("guildName", guildName)), "cancel", "delete", 5, OnLeaveConfirmed);
			}
		}
		else
		{
			global::ServiceLocator.UIManager.TimedConfirm(JB.Loc("guild_quit_title"), JB.LocWithParams("guild_quit_body", Hash.Create("guildName", guildName)), "cancel", "leave", 3, OnLeaveConfirmed);
		}
	}

	public void OnLeaveConfirmed()
	{
		// The name is read before Quit so that the flyup text can still use it afterwards.
		string guildName = GameState.Player.Guild.GuildName;
		// A pending sent invite for this guild id is dropped from the player's list.
		if (GameState.Player.GuildInviteSent != null && GameState.Player.GuildInviteSent.Contains(GameState.Player.Guild.GuildId))
		{
			GameState.Player.GuildInviteSent.Remove(GameState.Player.Guild.GuildId);
		}
		ServiceLocator.Stats.Count("guild", "member", "left");
		global::ServiceLocator.Guilds.GuildSigilDirty = true;
		GameState.Player.Guild.Quit();
		Parent.Close();
		ServiceLocator.UIManager.ShowFlyupText(JB.LocWithParams("guild_quit_confirm", Hash.Create("guildName", guildName)), FlyupTextBehavior.DEFAULT, "FlyupText");
		global::ServiceLocator.Chat.LeaveGuildChat();
		global::ServiceLocator.Guilds.EventLeaderboardDirty = true;
	}

	public void OnMOTDEditClicked()
	{
		// Records the text before focusing the input; OnMOTDSubmit compares against it.
		m_MotdValue = MOTDInput.value;
		MOTDInput.ForceSelect();
	}

	public void OnMOTDSubmit()
	{
		string value = MOTDInput.value;
		// When the text matches the recorded value, nothing is saved or broadcast. Otherwise the
		// local guild copy is updated first, the edit transaction is queued, and every tab is told
		// the data changed.
		if (value != m_MotdValue)
		{
			m_MotdValue = value;
			GameState.Player.Guild.GuildMOTD = value;
			EditGuildMOTDTransaction editGuildMOTDTransaction = new EditGuildMOTDTransaction(value);
			editGuildMOTDTransaction.queue();
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("guild_motd_saved"), FlyupTextBehavior.DEFAULT, "FlyupText");
			Parent.BroadcastGuildDataUpdated();
		}
	}

	public void OnGuildDetailsEditClicked()
	{
		// The edit interior is created once, under EditAnchorGO, and reused on later edits.
		if (EditInterior == null)
		{
			GameObject gameObject = global::ServiceLocator.ResourceCache.FetchPrefabFromDisk("GuildCreateEditInterior");
			EditInterior = gameObject.GetComponent<GuildCreateEditInterior>();
			EditAnchorGO.AddChild(gameObject);
			gameObject.transform.localScale = Vector3.one;
			gameObject.transform.localPosition = Vector3.zero;
		}
		Hashtable hashtable = new Hashtable();
		hashtable["position"] = new Vector3(-970f, 0f, -1f);
		hashtable["time"] = 0.5f;
		hashtable["isLocal"] = true;
		hashtable["easetype"] = iTween.EaseType.easeInQuint;
		// The roster rows are hidden after 0.5 seconds, the same length as the slide to x = -970.
		global::ServiceLocator.CoroutineEngine.SetTimeout(0.5f, TapContentsOff);
		EditInterior.SetupEdit(GameState.Player.Guild, EditCancelledCallback, EditSuccessCallback);
		iTween.MoveTo(base.gameObject, hashtable);
	}

	public void TweenEditBack()
	{
		Hashtable hashtable = new Hashtable();
		hashtable["position"] = Vector3.zero;
		hashtable["time"] = 0.5f;
		hashtable["isLocal"] = true;
		hashtable["easetype"] = iTween.EaseType.easeInQuint;
		iTween.MoveTo(base.gameObject, hashtable);
		// Rows are shown again 0.5 seconds after the slide back starts, matching the tween time,
		// and then the scroll root fades in.
		global::ServiceLocator.CoroutineEngine.SetTimeout(0.5f, TapContentsOn);
	}

	public void SetupNav()
	{
		// Each pip is 18 wide with a gap of 10, a pitch of 28. The row is centred on zero. For
		// example, 3 panes span 3*28-10 = 74, so the first pip sits at -37+9 = -28 and the pips
		// land at -28, 0 and 28. A single pane sits at 0.
		float num = 18f;
		float num2 = 10f;
		float num3 = num + num2;
		float num4 = (float)Panes.Length * num3 - num2;
		float num5 = ((Panes.Length != 1) ? (0f - num4 / 2f + num / 2f) : 0f);
		pips = new GameObject[Panes.Length];
		for (int i = 0; i < Panes.Length; i++)
		{
			GameObject gameObject = global::ServiceLocator.ResourceCache.FetchPrefabFromDisk("MOTDPip");
			gameObject.name = "pip_" + i;
			NavRoot.AddChild(gameObject);
			gameObject.transform.localPosition = new Vector3(num5 + num3 * (float)i, 0f, 0f);
			gameObject.transform.localScale = Vector3.one;
			pips[i] = gameObject;
		}
		CurrentNavIndex = 0;
		UpdateNav();
	}

	public void UpdateNav()
	{
		for (int i = 0; i < Panes.Length; i++)
		{
			Panes[i].SetActive(i == CurrentNavIndex);
			// The first child of each pip marks it as selected, and it is shown only on the
			// current pane's pip.
			pips[i].transform.GetChild(0).gameObject.SetActive(i == CurrentNavIndex);
		}
		// The arrows are hidden at the ends, so the unchecked steps in the two arrow handlers stay
		// within range.
		NavLeft.SetActive(CurrentNavIndex > 0);
		NavRight.SetActive(CurrentNavIndex < Panes.Length - 1);
	}

	public void OnLeftArrowClick()
	{
		CurrentNavIndex--;
		UpdateNav();
	}

	public void OnRightArrowClick()
	{
		CurrentNavIndex++;
		UpdateNav();
	}

	public void OnViewGuildEventClick()
	{
		EventLeaderboardPopup eventLeaderboardPopup = ServiceLocator.UIManager.QueuePopup<EventLeaderboardPopup>("EventsPopup", true, true, 0);
		eventLeaderboardPopup.Init(ActiveGuildEventId);
		// The event popup is queued before this popup closes; the id it receives is whatever
		// ActiveGuildEventId holds at click time.
		Parent.Close();
	}

	public void TapContentsOff()
	{
		foreach (GameObject currentResult in CurrentResults)
		{
			currentResult.SetActive(value: false);
		}
	}

	public void TapContentsOn()
	{
		foreach (GameObject currentResult in CurrentResults)
		{
			currentResult.SetActive(value: true);
		}
		TweenUtil.FadeIn(ScrollRoot);
	}

	public void EditCancelledCallback()
	{
		TweenEditBack();
	}

	public void EditSuccessCallback()
	{
		TweenEditBack();
		// After a successful edit, the other tabs are told the data changed, and then this view is
		// rebuilt from the updated guild.
		Parent.BroadcastGuildDataUpdated();
		RebuildView();
	}
}
