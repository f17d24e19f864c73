/*
 * Popup that shows one guild member's stats and, depending on who is looking, either guild
 * management actions or chat moderation actions for that member. It has two entry modes. Setup
 * renders from a GuildMember with a guild flag supplied by the caller. RenderFromChatMessage
 * derives everything from a chat message's sender metadata and sets ChatItem, which later tells
 * OnViewBaseClicked whose base to open. Each guild action runs the same chain: a Clicked handler
 * shows a timed confirmation, the Confirmed handler opens a waiting screen and sends the request,
 * and the Response handler reports the result, marks the roster dirty, fires OnActionTaken and
 * then redraws or closes.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuildMemberDetails : PopupBehavior 
{
	public UILabel PlayerName;
	public UILabel PlayerRole;
	public UISprite PlayerRoleIcon;
	public UILabel LevelLabel;
	public UILabel PowerLabel;
	public UILabel HonorLabel;
	public UILabel LastSeenLabel;

	public GameObject PromoteButtonGO;
	public GameObject DemoteButtonGO;
	public GameObject KickOutButtonGO;
	public GameObject MuteButtonGO;
	public GameObject ReportButtonGO;
	public GameObject ViewBaseGO;
	public GameObject LastSeenGO;
	public GameObject RoleGO;

	/// <summary>
	/// The member being shown. The promote, demote and kick handlers read it. In chat mode it is
	/// only filled in when the sender belongs to the player's guild.
	/// </summary>
	public GuildMember Member = null;
	/// <summary>
	/// Invoked after a successful promote, abdicate, demote or kick so the opener can refresh. It
	/// may be null, so every call site checks it first.
	/// </summary>
	public Callback OnActionTaken = null;

	protected bool IsMyGuild = false;
	/// <summary>
	/// Non-null only after RenderFromChatMessage. The mute and report handlers depend on it, and so
	/// does OnViewBaseClicked's choice of target.
	/// </summary>
	protected ChatMessage ChatItem = null;



	/// <summary>
	/// The fields are assigned before RenderPopup because it reads Member and IsMyGuild.
	/// OnPopupReady is called only after the content has been rendered.
	/// </summary>
	public void Setup(GuildMember member, bool isMyGuild, Callback onActionTaken)
	{
		OnActionTaken = onActionTaken;
		Member = member;
		IsMyGuild = isMyGuild;

		RenderPopup();

		ServiceLocator.SoundManager.SlideIn();

		ServiceLocator.UIManager.OnPopupReady(this);
	}

	/// <summary>
	/// Redraws every label and recomputes the action buttons from Member and the player's own role.
	/// The promote, abdicate and demote responses call it again after a role change.
	/// </summary>
	public void RenderPopup()
	{
		PlayerName.text = Member.ScreenName;
		PowerLabel.text = JB.LocWithParams("power_label", Hash.Create("power", Member.Power.ToString("N0")));
		LevelLabel.text = JB.LocWithParams("level_label", Hash.Create("level", Member.PlayerLevel.ToString("N0")));
		HonorLabel.text = JB.LocWithParams("honor_label", Hash.Create("honor", Member.TrophyCount.ToString("N0")));
		LastSeenLabel.text = JB.LocWithParams("last_seen_label", Hash.Create("ago", Util.FormatActiveTime(Member.LastSeen * 1000)));

		PlayerRole.text = JB.Loc("guild_role_" + Member.Role);


		// All five action buttons start hidden, and only the role checks below turn some back on,
		// so a redraw after a role change recomputes the set from scratch.
		PromoteButtonGO.SetActive(false);
		DemoteButtonGO.SetActive(false);
		KickOutButtonGO.SetActive(false);
		MuteButtonGO.SetActive(false);
		ReportButtonGO.SetActive(false);

		PlayerRoleIcon.spriteName = ServiceLocator.Guilds.GetSpriteForRole(Member.Role);

		// When you view yourself there is no base to visit, and the last-seen text is rebuilt from
		// the current game time.
		if (Member.UserId == GameState.Authentication.PlatformUserId)
		{
			ViewBaseGO.SetActive(false);
			LastSeenLabel.text = JB.LocWithParams("last_seen_label", Hash.Create("ago", Util.FormatActiveTime((long)ServiceLocator.time.gameTime)));
		}

		// Buttons appear only for someone else in your own guild, and only if your role is not
		// MEMBER. A MEMBER target gets kick and promote. An OFFICER target gets kick, promote
		// (which becomes abdicate) and demote, but only when you are not an OFFICER yourself. Any
		// other target role gets no buttons.
		if (IsMyGuild && Member.UserId != GameState.Authentication.PlatformUserId 
			&& GameState.Player.Guild.MyRole != "MEMBER")
		{
			if (Member.Role == "MEMBER")
			{
				KickOutButtonGO.SetActive(true);
				PromoteButtonGO.SetActive(true);
			}
			else if(Member.Role == "OFFICER" && GameState.Player.Guild.MyRole != "OFFICER")
			{
				KickOutButtonGO.SetActive(true);
				PromoteButtonGO.SetActive(true);
				DemoteButtonGO.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Plays the slide-out sound that pairs with the slide-in from Setup, then runs the base close.
	/// </summary>
	public override void Close()
	{
		ServiceLocator.SoundManager.SlideOut();
		base.Close();
	}

	// MODE FOR CHAT
	public void RenderFromChatMessage(ChatMessage chatItem)
	{
		// Chat mode starts from a clean button state because the popup can be shown for any
		// sender.
		PromoteButtonGO.SetActive(false);
		DemoteButtonGO.SetActive(false);
		KickOutButtonGO.SetActive(false);
		MuteButtonGO.SetActive(false);
		ReportButtonGO.SetActive(false);

		ChatItem = chatItem;

		Dictionary<string, string> data = chatItem.UserMetaData;

		PlayerName.text = ChatItem.SenderScreenName;

		// Reset here and set again only when the sender's GuildId metadata matches the player's
		// guild.
		IsMyGuild = false;

		bool isMyself = false;

		if (ChatItem.SenderUserId == GameState.Authentication.PlatformUserId)
		{
			ViewBaseGO.SetActive(false);
			isMyself = true;
		}
		else
		{
			ViewBaseGO.SetActive(true);
		}
		
		// The key is checked before indexing because the metadata dictionary may lack it, and the
		// indexer would throw.
		if (GameState.Player.Guild != null &&
			data.ContainsKey("GuildId") && GameState.Player.Guild.GuildId == data["GuildId"])
		{
			IsMyGuild = true;
		}

		// Missing Power or Level metadata shows as 0. A value that is present but not numeric
		// makes Convert.ToInt32 throw a FormatException.
		var power = 0;
		if (data.ContainsKey("Power"))
		{
			power = System.Convert.ToInt32(data["Power"]);
		}
		PowerLabel.text = JB.LocWithParams("power_label", Hash.Create("power", power.ToString("N0")));
		
		var level = 0;
		if (data.ContainsKey("Level"))
		{
			level = System.Convert.ToInt32(data["Level"]);
		}
		LevelLabel.text = JB.LocWithParams("level_label", Hash.Create("level", level.ToString("N0")));
		
		var trophies = -1;
		if (data.ContainsKey("Trophies"))
		{
			trophies = System.Convert.ToInt32(data["Trophies"]);
		}
		HonorLabel.text = JB.LocWithParams("honor_label", Hash.Create("honor", trophies.ToString("N0")));

		if (IsMyGuild)
		{
			// Use the guild roster rather than the chat metadata
			Member = GameState.Player.Guild.GetGuildMember(ChatItem.SenderUserId);

			// Guildmates get their last-seen time and role from the roster entry. Member is
			// dereferenced directly, so the sender must be found in the roster.
			LastSeenGO.SetActive(true);
			RoleGO.SetActive(true);
			LastSeenLabel.text = JB.LocWithParams("last_seen_label", Hash.Create("ago", Util.FormatActiveTime(Member.LastSeen * 1000)));
			PlayerRole.text = JB.Loc("guild_role_" + Member.Role);
			
			PlayerRoleIcon.spriteName = ServiceLocator.Guilds.GetSpriteForRole(Member.Role);
		}
		else
		{
			// Outsiders get no role or last-seen row. Mute and report are offered for anyone
			// except yourself.
			LastSeenGO.SetActive(false);
			RoleGO.SetActive(false);

			if (!isMyself)
			{
				MuteButtonGO.SetActive(true);
				ReportButtonGO.SetActive(true);
			}
		}
	}

	/// <summary>
	/// The scene change is queued first. Chat mode then targets the message sender, and roster mode
	/// targets Member.
	/// </summary>
	public void OnViewBaseClicked()
	{
		ServiceLocator.UIManager.QueueSceneChange(false);

		if (ChatItem != null)
		{
			ViewUserTransaction txn = new ViewUserTransaction(ChatItem.SenderUserId, -1);
			txn.queue();
		}
		else
		{
			ViewUserTransaction txn = new ViewUserTransaction(Member.UserId, -1);
			txn.queue();
		}
	}

	public void OnMuteClicked()
	{
		// Reachable only in chat mode, where ChatItem is set. Confirming runs OnMuteConfirmed.
		ServiceLocator.UIManager.TimedConfirm(JB.LocWithParams("chat_confirm_mute_title", Hash.Create("screenName", ChatItem.SenderScreenName)), JB.Loc("chat_confirm_mute_body"), "cancel", "mute", 3, new Callback(OnMuteConfirmed));
	}

	public void OnMuteConfirmed()
	{
		// Mutes the sender, shows a flyup and tweens the public chat view out.
		ServiceLocator.Chat.MuteUser(ChatItem.SenderUserId);
		ServiceLocator.UIManager.ShowFlyupText(JB.Loc("chat_player_muted"), FlyupTextBehavior.DEFAULT);
		(ServiceLocator.Chat as PubChatManager).ChatView.TweenOut();
	}

	public void OnReportClicked()
	{
		ServiceLocator.UIManager.TimedConfirm(JB.LocWithParams("chat_confirm_report_title", Hash.Create("screenName", ChatItem.SenderScreenName)), JB.Loc("chat_confirm_report_body"), "cancel", "report", 3, new Callback(OnReportConfirmed));
	}

	public void OnReportConfirmed()
	{
		// Queues the report for the sender and shows the success flyup right away, without waiting
		// for a reply.
		ReportUserTransaction txn = new ReportUserTransaction(ChatItem.SenderUserId);
		txn.queue();

		ServiceLocator.UIManager.ShowFlyupText(JB.Loc("chat_player_reported"), FlyupTextBehavior.DEFAULT);
		(ServiceLocator.Chat as PubChatManager).ChatView.TweenOut();
	}

	public void OnPromoteClicked()
	{
		// An OFFICER can only be raised by abdicating. That confirmation names MASTER as the new
		// role and passes 10 to TimedConfirm instead of the 3 used elsewhere. Both branches
		// confirm into OnPromoteConfirmed, and the server's result tells the two outcomes apart.
		if (Member.Role == "OFFICER")
		{
			// ABDICATE

			string title = JB.LocWithParams("guild_abdicate_title", Hash.Create("screenName", Member.ScreenName));
			string newRole = JB.Loc("guild_role_MASTER");
			string body = JB.LocWithParams("guild_abdicate_body", Hash.Create("screenName", Member.ScreenName, "newRole", newRole));
			ServiceLocator.UIManager.TimedConfirm(title, body, "cancel", "abdicate", 10, new Callback(OnPromoteConfirmed));
		}
		else
		{
			// PROMOTE

			string title = JB.LocWithParams("guild_promote_title", Hash.Create("screenName", Member.ScreenName));
			string newRole = JB.Loc("guild_role_OFFICER");
			string body = JB.LocWithParams("guild_promote_body", Hash.Create("screenName", Member.ScreenName, "newRole", newRole));
			ServiceLocator.UIManager.TimedConfirm(title, body, "cancel", "promote", 3, new Callback(OnPromoteConfirmed));
		}
	}
	
	public void OnPromoteConfirmed()
	{
		// The waiting screen stays up until OnPromotionResponse closes it.
		WaitingScreen.OpenScreen(JB.Loc("loading"));
		GameState.Player.Guild.promoteMember(Member, new GuildActionResponseHandler(OnPromotionResponse));
	}

	public void OnPromotionResponse(GuildMember member, string result)
	{
		// The outcome is handled in the callback given to CloseScreen. OK means a normal
		// promotion. ABDICATED means the player handed over leadership. Any other result R is
		// shown using the text for guild_promote_failed_reason_R.
		WaitingScreen.CloseScreen(delegate() {

			if (result == "OK")
			{
				ServiceLocator.Stats.Count("guild", "member", "promoted");

				ServiceLocator.UIManager.ShowFlyupText(JB.LocWithParams("guild_promote_complete", Hash.Create("screenName", member.ScreenName)), FlyupTextBehavior.DEFAULT);
				// Flags the roster for reload. The abdication, demotion and kick paths do the
				// same.
				ServiceLocator.Guilds.RosterDirty = true;

				if (OnActionTaken != null)
				{
					OnActionTaken();
				}

				RenderPopup();
			}
			else if (result == "ABDICATED")
			{
				ServiceLocator.Stats.Count("guild", "member", "abdicated");

				ServiceLocator.UIManager.ShowFlyupText(JB.LocWithParams("guild_abdicate_complete", Hash.Create("screenName", member.ScreenName, "guildName", GameState.Player.Guild.GuildName)), FlyupTextBehavior.DEFAULT);
				// Set before RenderPopup so the redraw drops the buttons for OFFICER targets,
				// which require the player's role to be something other than OFFICER.
				GameState.Player.Guild.MyRole = "OFFICER";
				ServiceLocator.Guilds.RosterDirty = true;

				if (OnActionTaken != null)
				{
					OnActionTaken();
				}

				RenderPopup();
			}
			else
			{
				ServiceLocator.UIManager.ShowFlyupText(JB.Loc("guild_promote_failed_reason_" + result), FlyupTextBehavior.ERROR);
			}});
	}

	public void OnDemoteClicked()
	{
		string title = JB.LocWithParams("guild_demote_title", Hash.Create("screenName", Member.ScreenName));
		string newRole = JB.Loc("guild_role_MEMBER");
		string body = JB.LocWithParams("guild_demote_body", Hash.Create("screenName", Member.ScreenName, "newRole", newRole));
		ServiceLocator.UIManager.TimedConfirm(title, body, "cancel", "demote", 3, new Callback(OnDemoteConfirmed));
	}
	
	public void OnDemoteConfirmed()
	{
		WaitingScreen.OpenScreen(JB.Loc("loading"));
		GameState.Player.Guild.demoteMember(Member, new GuildActionResponseHandler(OnDemotionResponse));
	}

	public void OnDemotionResponse(GuildMember member, string result)
	{
		// Success counts the demotion, flags the roster and redraws. Any other result R shows
		// guild_demote_failed_reason_R.
		WaitingScreen.CloseScreen(delegate() {

			if (result == "OK")
			{
				ServiceLocator.Stats.Count("guild", "member", "demoted");

				ServiceLocator.UIManager.ShowFlyupText(JB.LocWithParams("guild_demote_complete", Hash.Create("screenName", member.ScreenName)), FlyupTextBehavior.DEFAULT);
				ServiceLocator.Guilds.RosterDirty = true;

				if (OnActionTaken != null)
				{
					OnActionTaken();
				}

				RenderPopup();
			}
			else
			{
				ServiceLocator.UIManager.ShowFlyupText(JB.Loc("guild_demote_failed_reason_" + result), FlyupTextBehavior.ERROR);
			}});
	}

	public void OnKickConfirmed()
	{
		WaitingScreen.OpenScreen(JB.Loc("loading"));
		GameState.Player.Guild.kickMember(Member, new GuildActionResponseHandler(OnKickResponse));
	}
	
	public void OnKickResponse(GuildMember member, string result)
	{
		// On success the popup closes instead of redrawing, because the member has left the guild.
		WaitingScreen.CloseScreen(delegate() {

			if (result == "OK")
			{
				ServiceLocator.Stats.Count("guild", "member", "kicked");

				ServiceLocator.UIManager.ShowFlyupText(JB.LocWithParams("guild_kick_complete", Hash.Create("screenName", member.ScreenName)), FlyupTextBehavior.DEFAULT);
				ServiceLocator.Guilds.RosterDirty = true;

				if (OnActionTaken != null)
				{
					OnActionTaken();
				}

				Close();
			}
			else
			{
				ServiceLocator.UIManager.ShowFlyupText(JB.Loc("guild_kick_failed_reason_" + result), FlyupTextBehavior.ERROR);
			}});
	}

	/// <summary>
	/// Unlike promote and demote, the kick confirmation names no new role.
	/// </summary>
	public void OnKickClicked()
	{
		string title = JB.LocWithParams("guild_kick_title", Hash.Create("screenName", Member.ScreenName));
		string body = JB.LocWithParams("guild_kick_body", Hash.Create("screenName", Member.ScreenName));
		ServiceLocator.UIManager.TimedConfirm(title, body, "cancel", "kick", 3, new Callback(OnKickConfirmed));
	}

}
