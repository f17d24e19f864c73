/*
 * Runs in-game chat: builds the ChatView, polls the server for new channel messages and sends
 * player, system and guild-update messages. Incoming batches go through ReceiveMessages, which
 * drops message ids already delivered. It also records the newest SentOn per channel in
 * LastDeliveryTimes, which GetLastUpdateTimes hands out. Reconnect resets both maps, destroys the
 * view and queues a poll. Only the latest reconnect poll's answer rebuilds the view, then delivers
 * its history. Joining or leaving the guild channel edits the channel configuration and then
 * reconnects. Muted user ids are kept as a comma-joined persisted string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PubChatManager : MonoBehaviour, IChatManager
{
    private ChatConfiguration m_ChatConfiguration;
    private ChatView m_ChatView;

    public GameObject ChatViewGO;

    public ExitGames.Client.Photon.Chat.ChatClient ChatClient;

    /// <summary>
    /// DoGuildChatInitiatlization is set by JoinGuildChat and consumed once by the next
    /// InitializeView, which opens the Alliance channel and posts the join message.
    /// </summary>
    public bool IsConnected = false,
    	RequestViewCreation = false,
    	IsConnecting = false,
    	IsFetchingHistory = false,
    	DoGuildChatInitiatlization = false;

    /// <summary>
    /// Set by init or DoInitialChatConnect; LeaveGuildChat, JoinGuildChat, polling and
    /// GetLastUpdateTimes do nothing useful until it is true.
    /// </summary>
    protected bool m_HasInit;

    /// <summary>
    /// Holds the most recent reconnect poll, so that answers to older polls can be recognised and
    /// ignored.
    /// </summary>
    protected BaseTransaction m_ReconnectPoll;

    /// <summary>
    /// Seconds between polls for the channels' new messages while chat is set up.
    /// </summary>
    const float PollInterval = 5f;

    /// <summary>
    /// Message ids already passed to the view or sent by this client, used to avoid showing a
    /// message twice.
    /// </summary>
    protected Dictionary<string, bool> DeliveredMessages = new Dictionary<string, bool>();
    /// <summary>
    /// Per channel id, the largest SentOn delivered so far.
    /// </summary>
    protected Dictionary<string, long> LastDeliveryTimes = new Dictionary<string, long>();

    private List<ChatMessage> inBuffer = new List<ChatMessage>();

    public ChatConfiguration ChatConfiguration
    {
        get
        {
            return m_ChatConfiguration;
        }

        set
        {
            m_ChatConfiguration = value;
        }
    }

    public ChatView ChatView
    {
        get
        {
            return m_ChatView;
        }

        set
        {
            m_ChatView = value;
        }
    }

    protected List<string> MutedUsers = new List<string>();

    public void init()
    {
        // Runs at most once, and only when chat is enabled globally, allowed for the player and
        // enabled in the player's configuration.
        if (!m_HasInit
            && GameConstants.ENABLE_CHAT
            && GameState.Player.CanChat
            && GameState.Player.ChatConfiguration != null
            && GameState.Player.ChatConfiguration.Enabled) {
            m_HasInit = true;
            this.ChatConfiguration = GameState.Player.ChatConfiguration;
            InitMutedUsers();
            InitializeView();
            // Each channel is polled from its start until its messages (the login's among them) move its time on.
            foreach (string channelId in this.ChatConfiguration.ChannelById.Keys) {
                LastDeliveryTimes[channelId] = 0;
            }
        }
    }

    void Start()
    {
        // Starts the polling loop. PollForNewMessages reschedules itself, so this first timeout is
        // the only one Start needs to set.
        this.SetTimeout(PollInterval, PollForNewMessages);
    }

    /// <summary>
    /// Asks for each channel's messages since its last delivery, as Reconnect does; the next poll follows the answer.
    /// Nothing is asked while chat is not set up or a reconnect is rebuilding the view.
    /// </summary>
    public void PollForNewMessages()
    {
        // Until chat is set up the loop keeps ticking without queuing anything.
        if (!this.m_HasInit || this.ChatView == null) {
            this.SetTimeout(PollInterval, PollForNewMessages);
            return;
        }
        PollForNewChatMessagesTransaction xact = new PollForNewChatMessagesTransaction();
        xact.SuccessCallback = delegate { this.SetTimeout(PollInterval, PollForNewMessages); };
        xact.queue();
    }

    public ChatView GetChatView()
    {
        return this.ChatView;
    }

    public void DoInitialChatConnect() {
    	// only call if chat server is enabled, else do nothing
	    if (GameConstants.ENABLE_CHAT) {
	    	ChatConfiguration config = new ChatConfiguration();
	        config.DoInitialConfiguration();

	        // set the chat configuration
	        this.ChatConfiguration = GameState.Player.ChatConfiguration = config;
	        this.m_HasInit = true;
	        InitMutedUsers();
	    	this.Reconnect();
	    }
    }

    public void Reconnect() {
    	// Fresh maps drop the delivered ids, so the refetched history is shown again in the new
    	// view.
    	DeliveredMessages = new Dictionary<string, bool>();
    	LastDeliveryTimes = new Dictionary<string, long>();

    	if (this.ChatView != null) {
    		// Destroy is deferred by Unity, so the view reference only reads as null once the
    		// object is actually gone.
    		Destroy(this.ChatView.gameObject);
    	}

    	foreach (KeyValuePair<string, ChannelConfiguration> channel in this.ChatConfiguration.ChannelById) {
    		// Every configured channel restarts at time 0, so the poll asks for its full history.
    		LastDeliveryTimes[channel.Key] = 0;
    	}

        PollForNewChatMessagesTransaction xact = new PollForNewChatMessagesTransaction();
        xact.SuccessCallback = OnReconnectPollReturned;
        this.m_ReconnectPoll = xact;
        xact.queue();
    }

    public void OnReconnectPollReturned(BaseTransaction xact) {
    	// Only the last reconnect's answer builds the view: JoinGuildChat leaves the old guild's chat (a reconnect) before
    	// its own, and a view built for the first would be replaced by one on the default channel, the join message lost.
    	if (xact != this.m_ReconnectPoll) {
    		return;
    	}
    	this.InitializeView();
    	// The refetched history reaches the new view (the poll's own handling found no view).
    	if (xact.ResultsRaw != null && xact.ResultsRaw.ContainsKey("chatMessages")) {
    		this.HandleRawMessages(xact.ResultsRaw.GetSubtree("chatMessages"));
    	}
    }

	public void RetractView() {
		if (this.ChatView != null) {
			this.ChatView.Retract();
		}
	}

	public void HideView() {
		if (this.ChatView != null) {
			this.ChatView.Hide();
		}
	}

	public void ShowView() {
		if (this.ChatView != null) {
			this.ChatView.Show();
		}
	}

    public void LeaveGuildChat()
    {
    	if (!this.m_HasInit) {
    		return;
    	}

        // Removes the Alliance channel from all three collections. Reconnect below runs even when
        // no Alliance channel existed.
        if (this.ChatConfiguration.ChannelByName.ContainsKey("Alliance")) {
        	ChannelConfiguration channel = this.ChatConfiguration.ChannelByName["Alliance"];
        	this.ChatConfiguration.ChannelById.Remove(channel.ChannelId);
        	this.ChatConfiguration.ChannelByName.Remove("Alliance");
        	this.ChatConfiguration.JoinedChannels.Remove(channel);
		}

		this.Reconnect();
    }

    public void OnGuildStateUpdated() {
    	if (this.ChatView != null) {
			this.ChatView.OnGuildStateUpdated();
		}
    }

    public void InitializeView()
    {
    	// Any previous view is destroyed before a new one is loaded, so only one ChatView exists
    	// per manager.
    	if (this.ChatView != null) {
    		Destroy(this.ChatView.gameObject);
    	}

        this.ChatViewGO = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ChatView");

		ServiceLocator.UIManager.UIRoot.AddChild(this.ChatViewGO);
		this.ChatViewGO.transform.localPosition = Vector3.zero;
		this.ChatViewGO.transform.localScale = Vector3.one;

		this.ChatView = this.ChatViewGO.GetComponent<ChatView>();
		this.ChatView.Init(this.ChatConfiguration);

		this.ChatViewGO.SetActive(true);

        // default to hiding the Chatview
        bool shouldSeeIcon = false;
        
        TownHUD townHUD = ServiceLocator.UIManager.TownHUD;
        // The view is shown only when the active scene allows chat and the town HUD is absent or
        // visible; otherwise it is hidden.
        if (ServiceLocator.SceneManager.GetActiveScene() != null
        	&& ServiceLocator.SceneManager.GetActiveScene().ShowChat()) {
            if (townHUD == null || townHUD.isVisible) {
                shouldSeeIcon = true;
            }
        }
        if (shouldSeeIcon) {
            this.ShowView();
        } else {
            this.HideView();
        }

		if (this.DoGuildChatInitiatlization) {
			this.DoGuildChatInitiatlization = false;
			this.ChatView.SetActiveChannel("Alliance");
			this.ChatView.PopOpen();
			// The indexer assumes JoinGuildChat already added the Alliance channel; the flag is
			// only set there.
			this.SendSystemMessageToChannel(this.ChatConfiguration.ChannelByName["Alliance"], JB.LocWithParams("guild_member_joined", Hash.Create("screenName", GameState.Authentication.ScreenName)), false);
			GameState.Player.Guild.BroadcastUpdate();
		}
    }

    public int SortMessages(ChatMessage a, ChatMessage b) {
    	return a.SentOn.CompareTo(b.SentOn);
    }

    public void JoinGuildChat(string guildChannelId)
    {
    	if (!this.m_HasInit) {
    		return;
    	}

		// Leaving first drops any previous Alliance channel before the new one takes the same
		// name.
		this.LeaveGuildChat();

		ChannelConfiguration channel = new ChannelConfiguration();
		channel.ChannelId = guildChannelId;
		channel.ChannelName = "Alliance";

		this.ChatConfiguration.ChannelById[guildChannelId] = channel;
		this.ChatConfiguration.ChannelByName["Alliance"] = channel;
		this.ChatConfiguration.JoinedChannels.Add(channel);

		this.DoGuildChatInitiatlization = true;

		this.Reconnect();
    }

    public void SendSystemMessageToChannel(ChannelConfiguration channel, string message, bool OfficerOnly = false)
    {
		ChatMessage cm = new ChatMessage();
		cm.MessageId = System.Guid.NewGuid().ToString();
		cm.Type = "SYSTEM";
		cm.MessageArgs = new Dictionary<string, string>();
		cm.MessageArgs["raw"] = message;
		if(OfficerOnly) {
			cm.MessageArgs["OfficerOnly"] = OfficerOnly.ToString();
		}
		cm.SanitizedUserMessage = message;
		cm.Channel = channel;
		// SentOn and ReceivedOn both take gameTime cast to long, so local messages sort alongside
		// server ones by that value.
		cm.SentOn = (long)(ServiceLocator.time.gameTime);
		cm.UserMetaData = this.GenerateMetaData();
		cm.ReceivedOn = cm.SentOn;
		cm.SenderUserId = GameState.Authentication.PlatformUserId;
		cm.SenderScreenName = GameState.Authentication.ScreenName;
		cm.Language = GameConstants.CurrentLanguage.ToString();

		// The message is first echoed locally, then sent to the server.
		ServiceLocator.Chat.ReceiveMessage(cm, true);
        this.SendMessageToChannel(cm);
    }

    public void SendBasicMessageToChannel(ChannelConfiguration channel, string message)
    {
		ChatMessage cm = new ChatMessage();
		cm.MessageId = System.Guid.NewGuid().ToString();
		cm.Type = "BASIC";
		cm.SenderScreenName = GameState.Authentication.ScreenName;
		cm.SenderUserId = GameState.Authentication.PlatformUserId;
		cm.MessageArgs = new Dictionary<string, string>();
		cm.MessageArgs["raw"] = message;
		cm.SanitizedUserMessage = message;
		cm.UserMetaData = this.GenerateMetaData();
		cm.Channel = channel;
		cm.SentOn = (long)(ServiceLocator.time.gameTime);
		cm.ReceivedOn = cm.SentOn;

		cm.Language = GameConstants.CurrentLanguage.ToString();

		ServiceLocator.Chat.ReceiveMessage(cm, true);
        this.SendMessageToChannel(cm);
    }

    public void SendMessageToChannel(ChatMessage cm)
    {
    	// trying to send a message on a channel other than the Guild, return
    	// if player is banned we don't need to queue a transaction either
    	if (cm.Channel.ChannelName != "Alliance" && this.ChatConfiguration.Banned) {
    		return;
    	}

    	// make sure we don't double-process this message later
    	this.DeliveredMessages[cm.MessageId] = true;

        SendChatMessageTransaction xact = new SendChatMessageTransaction(cm.MessageId, cm.SanitizedUserMessage, cm.Type, cm.MessageArgs, cm.Channel.ChannelId, cm.Transient);
        xact.queue();
    }

    public Dictionary<string, string> GenerateMetaData()
    {
    	Dictionary<string, string> meta = new Dictionary<string, string>();
    	meta["ScreenName"] = GameState.Authentication.ScreenName;
    	meta["PlayerId"] = GameState.Authentication.PlatformUserId;
    	meta["Level"] = GameState.Player.Level.ToString();
    	// Guild fields read "None" when the player has no guild, so every key is always present.
    	meta["GuildId"] = "None";
    	if(GameState.Player.Guild != null)
    	{
    		meta["GuildId"] = GameState.Player.Guild.GuildId;
    	}
    	meta["GuildName"] = "None";
    	if(GameState.Player.Guild != null)
    	{
    		meta["GuildName"] = GameState.Player.Guild.GuildName;
    	}
    	meta["HeraldShapeChoice"] = "None";
    	if(GameState.Player.Guild != null)
    	{
    		meta["HeraldShapeChoice"] = GameState.Player.Guild.Herald;
    	}
		meta["HeraldColorChoice"] = "None";
    	if(GameState.Player.Guild != null)
    	{
    		meta["HeraldColorChoice"] = GameState.Player.Guild.HeraldColorChoice;
    	}
		meta["Trophies"] = GameState.Player.GetResourceValue("e_resource_pvp_trophy").ToString();
		meta["HeraldForegoundColorChoice"] = "None";
    	if(GameState.Player.Guild != null)
    	{
    		meta["HeraldForegoundColorChoice"] = GameState.Player.Guild.HeraldForegroundColorChoice;
    	}
    	meta["Power"] = Util.CalculateTotalPower(GameState.Player, GameState.Map).ToString();
		meta["Role"] = "None";
		if(GameState.Player.Guild != null)
    	{
    		meta["Role"] = GameState.Player.Guild.MyRole;
    	}

    	return meta;
    }

    public void SendGuildUpdateToChannel(ChannelConfiguration channel, string type, string updateParam)
    {
		ChatMessage cm = new ChatMessage();
		cm.MessageId = System.Guid.NewGuid().ToString();
		cm.Type = "GUILD_UPDATE";
		cm.MessageArgs = new Dictionary<string, string>();
		cm.MessageArgs["raw"] = "guildUpdate";
		cm.MessageArgs["updateType"] = type;
		cm.MessageArgs["updateParam"] = updateParam;
		cm.Channel = channel;
		cm.Transient = true;
		cm.UserMetaData = this.GenerateMetaData();
		cm.SentOn = (long)(ServiceLocator.time.gameTime);
		cm.ReceivedOn = cm.SentOn;
		cm.Language = GameConstants.CurrentLanguage.ToString();

		ServiceLocator.Chat.ReceiveMessage(cm, true);
        this.SendMessageToChannel(cm);
    }

    public void CheckForAutoSendMessages()
    {
    	if (this.ChatView != null && GameState.Player.GetFlagValue("greetGuild", 0) > 0) {
    		// The flag is cleared before the guild check, so a player with no guild also loses the
    		// pending greeting. Without a view the flag is kept for a later call.
    		GameState.Player.setFlag("greetGuild", 0); // only greet once

    		if (GameState.Player.Guild != null) {
    			this.ChatView.SetActiveChannel("Alliance");
				this.ChatView.PopOpen();
				this.SendSystemMessageToChannel(this.ChatConfiguration.ChannelByName["Alliance"], JB.LocWithParams("guild_member_joined", Hash.Create("screenName", GameState.Authentication.ScreenName)), false);
				GameState.Player.Guild.BroadcastUpdate();
    		}
    	}
	}

    public void ReceiveMessage(ChatMessage message, bool isEcho)
    {
		List<ChatMessage> messages = new List<ChatMessage>();
		messages.Add(message);
		this.ReceiveMessages(messages, isEcho);
    }

    public void ReceiveMessages(List<ChatMessage> messages, bool isEcho)
    {
	    if (this.ChatView != null) {
	    	// sort the messages to send through first
	    	messages.Sort(this.SortMessages);

	    	List<ChatMessage> messagesToPass = new List<ChatMessage>();

	    	// make sure we don't pass on a message to the view twice
    		foreach (ChatMessage cm in messages) {
    			if (!this.DeliveredMessages.ContainsKey(cm.MessageId)) {
    				messagesToPass.Add(cm);
    				this.DeliveredMessages[cm.MessageId] = true;

    				// update the last delivery timestamp
    				long lastDelivery = 0;

    				if (this.LastDeliveryTimes.ContainsKey(cm.Channel.ChannelId)) {
						lastDelivery = this.LastDeliveryTimes[cm.Channel.ChannelId];
    				}

    				// Only a newer SentOn moves the channel's time forward. With a stored 100 and
    				// messages at 90 and 120, the stored time becomes 120.
    				if (cm.SentOn > lastDelivery) {
    					this.LastDeliveryTimes[cm.Channel.ChannelId] = cm.SentOn;
    				}
    			}
    		}

    		this.ChatView.ReceiveMessages(messagesToPass, isEcho);
	    }
    }

    public void HandleRawMessages(Dictionary<string, object> rawMessages)
    {
    	// Without a view nothing is parsed. Messages are not marked delivered either, so they can
    	// arrive again later.
    	if (this.ChatView == null) {
    		return;
    	}

    	List<ChatMessage> messages = new List<ChatMessage>();

    	foreach (KeyValuePair<string, object> channelMessages in rawMessages) {
    		// Keys are channel ids; messages for channels not in the configuration are skipped.
    		if (this.ChatConfiguration.ChannelById.ContainsKey(channelMessages.Key)) {
    			List<object> messageArray = channelMessages.Value as List<object>;

    			foreach (object messageRaw in messageArray) {
    				ChatMessage cm = ChatMessage.LoadFromServerObject(messageRaw as Dictionary<string, object>);
    				cm.Channel = this.ChatConfiguration.ChannelById[channelMessages.Key];
    				messages.Add(cm);
				}
    		}
    	}

    	this.ReceiveMessages(messages, false);
    }

	public Dictionary<string, long> GetLastUpdateTimes() {
		if(GameConstants.ENABLE_CHAT) {
		    if(this.m_HasInit) {
		    	// Returns the live dictionary itself, not a copy, or null when chat is disabled or
		    	// not set up.
		    	return this.LastDeliveryTimes;
		    }
			return null;
		}
		return null;
	}

    public void InitMutedUsers(){
        if (ServiceLocator.persistence.hasProperty("MutedUsers")) {
            try{
                // Any exception while reading the stored list is swallowed, leaving the current
                // list unchanged.
                MutedUsers = ServiceLocator.persistence.getProperty("MutedUsers").Split(',').ToList();
            } catch(Exception){
            } 
        }  
    }  
    
    public void MuteUser(string userId) {
        if(!MutedUsers.Contains(userId)){
            MutedUsers.Add(userId);
            ServiceLocator.persistence.setProperty("MutedUsers", string.Join(",", MutedUsers.ToArray()));
            ServiceLocator.persistence.saveAll();
            // The id is persisted and saved at once, then the view is told; ChatView must exist
            // when a new id is muted.
            this.ChatView.OnUserMuted(userId);
        }
    }

    public bool IsMutedUser(string userId) {
        // The player's own id never counts as muted, even if stored in the list.
        return MutedUsers.Contains(userId) && userId != GameState.Authentication.PlatformUserId;
    }
}
