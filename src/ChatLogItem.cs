/*
 * Renders one chat message as a list row. Render fills the labels, guild sigil and
 * official-account marker from the message, then sizes the row by the body's line count. Update
 * reuses the Message and View it stores to refresh the relative send time every ten seconds, and
 * OnClick passes the row back to that view. Render has to run first, because the other methods
 * read those fields. OnGuildStateUpdated recomputes guild membership against the current player
 * and redraws the sigil when it matches.
 */
using UnityEngine;
using System;

public class ChatLogItem : MonoBehaviour
{
	public UILabel SentAgoLabel;
	public UILabel BodyLabel;
	public UILabel SenderNameLabel;
	public UILabel YouSenderNameLabel;
	public GameObject JBLogo;
	public UIWidget BackgroundContainer;
	public GameObject GuildBannerRoot;
	public GameObject NoGuildRoot;
	public GuildSigil Sigil;
	[System.NonSerialized]
	public bool IsMe = false;
	[System.NonSerialized]
	public bool IsMyGuild = false;
	public ChatMessage Message;
	public ChatView View;
	public double LastTimeTick;
	public bool Render(ChatView view, ChatMessage message)
	{
		if (message == null) { return false; }

		View = view;
		// A message counts as the local user's when its sender id equals the signed-in platform
		// user id.
		if (message.SenderUserId == GameState.Authentication.PlatformUserId) { IsMe = true; }
		
		if (GuildBannerRoot != null)
		{
			if (message.UserMetaData.ContainsKey("HeraldShapeChoice") && message.UserMetaData["HeraldShapeChoice"] != "None")
			{
				string symbol = message.UserMetaData["HeraldShapeChoice"];
				// Once a shape other than "None" is present, both colour keys are read without a
				// presence check, so they are expected alongside it.
				string backgroundColor = message.UserMetaData["HeraldColorChoice"];
				string foregroundColor = message.UserMetaData["HeraldForegoundColorChoice"];
				
				Sigil = GuildSigil.Render(GuildBannerRoot, symbol, backgroundColor, foregroundColor, 5);
				if (GameState.Player.Guild != null && message.UserMetaData.ContainsKey("GuildId") && GameState.Player.Guild.GuildId == message.UserMetaData["GuildId"])
				{
					IsMyGuild = true;
				}
				NoGuildRoot.SetActive(false);
			}
			else
			{
				NoGuildRoot.SetActive(true);
			}
		}
		
		bool official = Util.IsOfficialAccount(message.SenderUserId);
		if (JBLogo != null)
		{
			if (official)
			{
				JBLogo.SetActive(true);
			}
			else
			{
				JBLogo.SetActive(false);
			}
		}
		
		
		
		Message = message;
		if (message.Type == "SYSTEM")
		{
			// System messages get a fixed body colour; other types keep the label's current
			// colour.
			BodyLabel.color = new Color(1f, .9019608f, .1019608f, 1f);
		}
		// Starts the ten-second timer that Update uses to refresh the "sent ago" text.
		LastTimeTick = Time.realtimeSinceStartup;
		BodyLabel.text = Message.SanitizedUserMessage;
		
		// processedText is the label's text after NGUI wraps it, so a message wrapped onto three
		// lines gives 1 + 2 = 3 and a 117-high row. Four or more lines are also held at 117.
		int numberOfNewlines = 1 + BodyLabel.processedText.CountNewlines();

        UIWidget selfWidget = GetComponent<UIWidget>();
        BoxCollider selfCollider = GetComponent<BoxCollider>();

        if (numberOfNewlines <= 0)
		{
			BackgroundContainer.SetRect(-220, 45, 365, 73);

			selfWidget.OverrideHeight = 73;
			selfWidget.SetRect(-220, 45, 365, 73);
        }
		else if (numberOfNewlines <= 1)
        {
            BackgroundContainer.SetRect(-220, 45, 365,73);

			selfWidget.OverrideHeight = 73;
			selfWidget.SetRect(-220, 45, 365, 73);
		}
        else if (numberOfNewlines <= 2)
        {
            BackgroundContainer.SetRect(-220, 45, 365, 98);

			selfWidget.SetRect(-220, 45, 365, 98);
			selfWidget.OverrideHeight = 98;
        }
        else if (numberOfNewlines <= 3)
        {
            BackgroundContainer.SetRect(-220, 45, 365, 117);
			selfWidget.SetRect(-220, 45, 365, 117);

			selfWidget.OverrideHeight = 117;
		}
		else
		{
            BackgroundContainer.SetRect(-220, 45, 365, 117);
			selfWidget.SetRect(-220, 45, 365, 117);
			selfWidget.OverrideHeight = 117;
			
		}
		
		selfWidget.OverrideWidth = 307;
		
		
		if (IsMe)
		{
			YouSenderNameLabel.gameObject.SetActive(true);
			SenderNameLabel.gameObject.SetActive(false);

			YouSenderNameLabel.text = Message.SenderScreenName;
		}
		else
		{
			if (official)
			{
				// The bracketed hex is an NGUI colour tag that tints official senders' names.
				SenderNameLabel.text = "[FFCC33]" + Message.SenderScreenName;
			}
			else
			{
				SenderNameLabel.text = Message.SenderScreenName;
				
			}
			YouSenderNameLabel.gameObject.SetActive(false);
			SenderNameLabel.gameObject.SetActive(true);
		}
		
		BackgroundContainer.gameObject.transform.localPosition = new Vector3(-220, 45, 0);
		SentAgoLabel.text = Util.FormatChatTime(Message.SentOn);
		return true;
	}

	public void Update()
	{
		// For example, with LastTimeTick at 100.0 the label refreshes on the first frame after
		// 110.0 and the timer restarts from that frame.
		if (Time.realtimeSinceStartup - LastTimeTick > 10.0)
		{
			LastTimeTick = Time.realtimeSinceStartup;
			SentAgoLabel.text = Util.FormatChatTime(Message.SentOn);
		}
	}
	
	public void OnClick()
	{
		View.OnItemClicked(this);
	}
	
	public  void OnGuildStateUpdated()
	{
		// Cleared first, so a player who has left the guild no longer matches.
		this.IsMyGuild = false;
		if (GameState.Player.Guild != null && Message.UserMetaData.ContainsKey("GuildId") && GameState.Player.Guild.GuildId == Message.UserMetaData["GuildId"])
		{
			this.IsMyGuild = true;
		}
		
		if (GuildBannerRoot != null && this.IsMyGuild)
		{
			
			// The old sigil is destroyed before a new one is rendered so that two never stack
			// under the banner root.
			if (Sigil != null) { GameObject.Destroy(Sigil.gameObject); }
			Sigil = GuildSigil.Render(GuildBannerRoot, GameState.Player.Guild, 5);
			
		}
	}
	
}
