using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The chat panel on the HUD: slides out from the screen edge (like the HUD submenu), shows the
/// messages of the active channel, sends what is typed into its input to that channel, and keeps
/// an unread badge while retracted. PubChatManager creates it and hands it the messages.
/// </summary>
public class ChatView : MonoBehaviour
{
	public UIWidget Container;

	public float XPositionIn;

	public float XPositionOut;

	public float TweenDuration = 0.25f;

	public Collider BGCollider;

	public GameObject IntercepterGO;

	public UIPanel Panel;

	// Panel depth above the HUD, and below popups while one is open.
	public int RaisedDepth = 40;

	public int LoweredDepth = 0;

	public UIGrid LogGrid;

	public UIScrollView LogScrollView;

	public UIInput MessageInput;

	public UILabel ChannelLabel;

	public GameObject BadgeGO;

	public UILabel BadgeLabel;

	public int MaxMessagesPerChannel = 50;

	protected ChatConfiguration Configuration;

	protected ChannelConfiguration ActiveChannel;

	protected Dictionary<string, List<ChatMessage>> MessagesByChannel = new Dictionary<string, List<ChatMessage>>();

	protected List<ChatLogItem> Items = new List<ChatLogItem>();

	protected int UnreadCount;

	protected bool m_IsOut;

	protected bool m_IsTweening;

	public bool IsOut
	{
		get { return m_IsOut; }
	}

	public void Init(ChatConfiguration configuration)
	{
		Configuration = configuration;
		MessagesByChannel = new Dictionary<string, List<ChatMessage>>();
		UnreadCount = 0;
		m_IsOut = false;
		m_IsTweening = false;

		MessageInput.onSubmit.Clear();
		EventDelegate.Add(MessageInput.onSubmit, OnSubmit);
		IntercepterGO.SetActive(false);

		ActiveChannel = null;
		if (configuration != null)
		{
			if (configuration.ChannelById.ContainsKey(ChatConfiguration.DEFAULT_CHANNEL_ID))
			{
				ActiveChannel = configuration.ChannelById[ChatConfiguration.DEFAULT_CHANNEL_ID];
			}
			else if (configuration.JoinedChannels.Count > 0)
			{
				ActiveChannel = configuration.JoinedChannels[0];
			}
		}

		UpdateNubPosition(XPositionIn);
		RaiseDepth();
		RefreshChannel();
		RefreshBadge();
	}

	/* Showing and sliding */

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		if (m_IsOut)
		{
			m_IsOut = false;
			m_IsTweening = false;
			UpdateNubPosition(XPositionIn);
			IntercepterGO.SetActive(false);
		}
		gameObject.SetActive(false);
	}

	public void OnNubClicked()
	{
		if (m_IsTweening)
		{
			return;
		}
		if (m_IsOut)
		{
			TweenBackIn();
		}
		else
		{
			TweenOut();
		}
	}

	/// <summary>
	/// Opens the panel (when it is not already out), e.g. on the active channel after joining a
	/// guild.
	/// </summary>
	public void PopOpen()
	{
		Show();
		if (!m_IsOut)
		{
			TweenOut();
		}
	}

	public void Retract()
	{
		if (m_IsOut)
		{
			TweenBackIn();
		}
	}

	public void TweenOut()
	{
		ServiceLocator.SoundManager.SlideOut();
		m_IsTweening = true;
		m_IsOut = true;
		UnreadCount = 0;
		RefreshBadge();
		RenderActiveChannel();
		SlideNub(XPositionIn, XPositionOut);
		IntercepterGO.SetActive(true);
	}

	public void TweenBackIn()
	{
		ServiceLocator.SoundManager.SlideIn();
		m_IsTweening = true;
		m_IsOut = false;
		SlideNub(XPositionOut, XPositionIn);
		IntercepterGO.SetActive(false);
	}

	/// <summary>
	/// Tweens the panel's left anchor from one x to the other, through UpdateNubPosition, and
	/// calls OnAnimationComplete at the end.
	/// </summary>
	void SlideNub(float from, float to)
	{
		Hashtable hashtable = new Hashtable();
		hashtable["from"] = from;
		hashtable["to"] = to;
		hashtable["time"] = TweenDuration;
		hashtable["OnUpdate"] = "UpdateNubPosition";
		hashtable["OnComplete"] = "OnAnimationComplete";
		iTween.ValueTo(gameObject, hashtable);
	}

	public void UpdateNubPosition(float val)
	{
		Container.leftAnchor.absolute = (int)val;
	}

	public void OnAnimationComplete()
	{
		m_IsTweening = false;
	}

	/// <summary>
	/// True when the panel is out and the touch lands on it, so the map ignores the touch.
	/// </summary>
	public bool IsFingerOnSubmenu(Vector3 position)
	{
		if (!m_IsOut)
		{
			return false;
		}
		Ray ray = ServiceLocator.HUDCamera.gameObject.GetComponent<Camera>().ScreenPointToRay(position);
		RaycastHit hitInfo;
		return BGCollider.Raycast(ray, out hitInfo, 1E+08f);
	}

	/* Depth against popups */

	public void LowerDepth()
	{
		Panel.depth = LoweredDepth;
	}

	public void RaiseDepth()
	{
		Panel.depth = RaisedDepth;
	}

	/* Channels */

	/// <summary>
	/// Shows the channel of the given name (e.g. "Alliance") when the player is in it.
	/// </summary>
	public void SetActiveChannel(string channelName)
	{
		if (Configuration == null || !Configuration.ChannelByName.ContainsKey(channelName))
		{
			GameLog.warn("Chat channel not joined: " + channelName);
			return;
		}
		ActiveChannel = Configuration.ChannelByName[channelName];
		RefreshChannel();
	}

	protected void RefreshChannel()
	{
		ChannelLabel.text = ActiveChannel != null ? ActiveChannel.ChannelName : string.Empty;
		RenderActiveChannel();
	}

	/// <summary>
	/// Joining or leaving a guild: the rows recheck which senders are guild mates, and the guild
	/// channel is left for the public one when it is gone.
	/// </summary>
	public void OnGuildStateUpdated()
	{
		if (ActiveChannel != null && Configuration != null && !Configuration.ChannelById.ContainsKey(ActiveChannel.ChannelId))
		{
			ActiveChannel = Configuration.ChannelById.ContainsKey(ChatConfiguration.DEFAULT_CHANNEL_ID) ? Configuration.ChannelById[ChatConfiguration.DEFAULT_CHANNEL_ID] : null;
			RefreshChannel();
		}

		foreach (ChatLogItem item in Items)
		{
			item.OnGuildStateUpdated();
		}
	}

	/* Messages */

	public void ReceiveMessages(List<ChatMessage> messages, bool isEcho)
	{
		bool activeChanged = false;
		foreach (ChatMessage message in messages)
		{
			string channelId = ChannelIdOf(message);
			List<ChatMessage> log;
			if (!MessagesByChannel.TryGetValue(channelId, out log))
			{
				log = new List<ChatMessage>();
				MessagesByChannel[channelId] = log;
			}
			log.Add(message);
			if (log.Count > MaxMessagesPerChannel)
			{
				log.RemoveAt(0);
			}

			if (ActiveChannel != null && channelId == ActiveChannel.ChannelId)
			{
				activeChanged = true;
			}
			if (!isEcho && !m_IsOut)
			{
				UnreadCount++;
			}
		}

		if (activeChanged)
		{
			RenderActiveChannel();
		}
		RefreshBadge();
	}

	public void OnUserMuted(string userId)
	{
		foreach (List<ChatMessage> log in MessagesByChannel.Values)
		{
			log.RemoveAll(m => m.SenderUserId == userId);
		}
		RenderActiveChannel();
	}

	/// <summary>
	/// A row was tapped: the sender's details open (with mute and report), except for system
	/// messages.
	/// </summary>
	public void OnItemClicked(ChatLogItem item)
	{
		if (item.Message.Type == "SYSTEM")
		{
			return;
		}
		GuildMemberDetails details = ServiceLocator.UIManager.OpenPopupImmediate<GuildMemberDetails>("GuildPlayerDetailsInterior", true, false);
		details.RenderFromChatMessage(item.Message);
		Retract();
	}

	/// <summary>
	/// Sends what was typed to the active channel.
	/// </summary>
	public void OnSubmit()
	{
		if (ActiveChannel == null)
		{
			return;
		}
		string text = MessageInput.value == null ? string.Empty : MessageInput.value.Trim();
		if (text.Length == 0)
		{
			return;
		}
		MessageInput.value = string.Empty;

		((PubChatManager)ServiceLocator.Chat).SendBasicMessageToChannel(ActiveChannel, text);
	}

	protected string ChannelIdOf(ChatMessage message)
	{
		if (message.Channel != null && !string.IsNullOrEmpty(message.Channel.ChannelId))
		{
			return message.Channel.ChannelId;
		}
		return ChatConfiguration.DEFAULT_CHANNEL_ID;
	}

	protected void RenderActiveChannel()
	{
		LogGrid.gameObject.DestroyAllChildrenRIGHTNOW();
		Items.Clear();

		List<ChatMessage> log;
		if (ActiveChannel == null || !MessagesByChannel.TryGetValue(ActiveChannel.ChannelId, out log))
		{
			return;
		}

		// Newest first.
		for (int i = log.Count - 1; i >= 0; i--)
		{
			GameObject row = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ChatLogItem");
			LogGrid.gameObject.AddChild(row);
			row.transform.localScale = Vector3.one;
			ChatLogItem item = row.GetComponent<ChatLogItem>();
			if (item.Render(this, log[i]))
			{
				Items.Add(item);
			}
		}
		LogGrid.Reposition();
		LogScrollView.ResetPosition();
	}

	protected void RefreshBadge()
	{
		BadgeGO.SetActive(UnreadCount > 0 && !m_IsOut);
		BadgeLabel.text = UnreadCount.ToString("N0");
	}
}
