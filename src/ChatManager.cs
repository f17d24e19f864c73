/*
 * Drives a Photon Chat client as a Unity component. init checks that chat is allowed and starts
 * the client. Connecting leads to OnConnected, which subscribes to every joined channel, and
 * OnSubscribed then marks the manager connected. Update services the client each frame and
 * restarts it when it is initialised but neither connecting nor connected. The guild methods edit
 * the shared ChatConfiguration channel lookups and restart the client so the new channel set is
 * subscribed. Outgoing messages are echoed locally before being published as JSON.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using ExitGames.Client.Photon.Chat;

public class ChatManager : MonoBehaviour, IChatClientListener, IChatManager
{
	private ChatConfiguration m_ChatConfiguration;
    public ChatConfiguration ChatConfiguration 
    {
        get { return m_ChatConfiguration; }
        set { m_ChatConfiguration = value; }
    }

    public GameObject ChatViewGO = null;

    public ChatClient ChatClient = null;
    public bool IsConnected = false;
    public bool IsConnecting = false;

    public bool DoGuildChatInitiatlization = false;

    /// <summary>
    /// Set once by a successful init; it guards the guild-channel edits and enables the restart in
    /// Update.
    /// </summary>
    protected bool m_HasInit = false;

    /// <summary>
    /// If any gating check fails, m_HasInit stays false, so a later call tries again.
    /// </summary>
    public void init()
    {
    	if (m_HasInit) {
    		return;
    	}

    	if (GameConstants.ENABLE_CHAT && GameState.Player.CanChat && GameState.Player.ChatConfiguration != null && GameState.Player.ChatConfiguration.Enabled) {

    		m_HasInit = true;

    		this.ChatConfiguration = GameState.Player.ChatConfiguration;
    		StartChatClient();
        }
    }

    /// <summary>
    /// IsConnecting is set before Connect so Update does not start a second attempt. An existing
    /// client is disconnected and reused, and subscriptions are made again in OnConnected with the
    /// current channel list.
    /// </summary>
    public void StartChatClient()
    {
        this.IsConnecting = true;

        // Create the client if it's NULL
        if (this.ChatClient == null) 
        {
            this.ChatClient = new ChatClient(this);
        } 
        else 
        {
            this.ChatClient.Disconnect();
        }

        this.ChatClient.Connect(GameConstants.PHOTO_API_KEY, "1.0", GameState.Authentication.PlatformUserId, null);
    }

    public void DoInitialChatConnect()
    {
    }

    /// <summary>
    /// Wraps a single message in a list so single and batch delivery share ReceiveMessages.
    /// </summary>
    public void ReceiveMessage(ChatMessage message, bool isEcho)
    { 
    	var messages = new List<ChatMessage>();
    	messages.Add(message);
        ReceiveMessages(messages, isEcho);
    }

    public void ReceiveMessages(List<ChatMessage> messages, bool isEcho)
    {
    	
    }

    public void HideView()
    {
       
    }

    public void ShowView()
    {
        
    }

    


    public void HandleRawMessages(Dictionary<string, object> rawMessages)
    {
        GameLog.warn("Handle Raw Messages");
    }

    public Dictionary<String,long> GetLastUpdateTimes()
    {
       return null;
    }

    public ChatView GetChatView()
    {
    	return null;
    }



    public void RetractView()
    {
        
    }



    public void OnGuildStateUpdated()
    {
        
    }

    public void Reconnect()
    {
    }

    /// <summary>
    /// Removes the "Alliance" entry from ChannelById, ChannelByName and JoinedChannels together so
    /// the three stay in step.
    /// </summary>
    public void LeaveGuildChat()
    {
        if (!m_HasInit) {
            return;
        }
        if (this.ChatConfiguration.ChannelByName.ContainsKey("Alliance")) {
            
            ChannelConfiguration guildChatCfg = this.ChatConfiguration.ChannelByName["Alliance"];
            this.ChatConfiguration.ChannelById.Remove(guildChatCfg.ChannelId);
            this.ChatConfiguration.ChannelByName.Remove("Alliance");
            this.ChatConfiguration.JoinedChannels.Remove(guildChatCfg);
        }
    }

    public void InitializeView()
    {
       
    }

    

   

    public ChatManager()
    {
    }

    /// <summary>
    /// Photon's client only sends and dispatches callbacks while Service is called regularly. The
    /// restart needs IsConnecting to be false, which only OnSubscribed sets, so it catches a
    /// disconnect after a completed subscription.
    /// </summary>
    public void Update()
    {
        if (this.ChatClient != null) 
        {
            this.ChatClient.Service();
        }

        if (m_HasInit && !this.IsConnecting && !this.IsConnected) {
            StartChatClient();
        }
    }

    /// <summary>
    /// Clearing first keeps at most one "Alliance" channel. The restart makes the reconnect
    /// subscribe to the new channel.
    /// </summary>
    public void JoinGuildChat(string guildChannelId)
    {
    	if (!m_HasInit) {
    		return;
    	}

        LeaveGuildChat();

        var guildChatCfg = new ChannelConfiguration();
        guildChatCfg.ChannelId = guildChannelId;
        guildChatCfg.ChannelName = "Alliance";
        
        this.ChatConfiguration.ChannelById[guildChannelId] = guildChatCfg;
        this.ChatConfiguration.ChannelByName["Alliance"] = guildChatCfg;
        this.ChatConfiguration.JoinedChannels.Add(guildChatCfg);

        this.DoGuildChatInitiatlization = true;

        StartChatClient();
    }

    /// <summary>
    /// Subscribing here is what eventually reaches OnSubscribed and marks the manager connected.
    /// </summary>
    public void OnConnected()
    {
        JoinChannels(this.ChatConfiguration);
        this.ChatClient.SetOnlineStatus(ChatUserStatus.Online);
    }

    /// <summary>
    /// Echoes through ServiceLocator.Chat with isEcho set before publishing. ReceivedOn equals
    /// SentOn, which is the game time truncated to a long.
    /// </summary>
    public void SendSystemMessageToChannel(ChannelConfiguration channel, string message, bool isOfficerOnly) {

        ChatMessage cm = new ChatMessage();
        cm.Type = "SYSTEM";
        cm.MessageArgs = new Dictionary<string, string>();
        cm.MessageArgs["raw"] = message;
        cm.Channel = channel;
        cm.SentOn = (long) ServiceLocator.time.gameTime;
        cm.ReceivedOn = cm.SentOn;
        cm.SenderUserId = GameState.Authentication.PlatformUserId;
        cm.Language = GameConstants.CurrentLanguage.ToString();

        ServiceLocator.Chat.ReceiveMessage(cm, true);

        SendMessageToChannel(cm);
    }

    public void SendBasicMessageToChannel(ChannelConfiguration channel, string message)
    {
        ChatMessage cm = new ChatMessage();
        cm.Type = "BASIC";
        cm.SenderScreenName = GameState.Authentication.ScreenName;
        cm.SenderUserId = GameState.Authentication.PlatformUserId;
        cm.MessageArgs = new Dictionary<string, string>();
        cm.MessageArgs["raw"] = message;
        cm.Channel = channel;
        cm.SentOn = (long) ServiceLocator.time.gameTime;
        cm.ReceivedOn = cm.SentOn;
        cm.Language = GameConstants.CurrentLanguage.ToString();

        ServiceLocator.Chat.ReceiveMessage(cm, true);
        GameLog.warn("SENDING BASIC MESSAGE " + message);
        SendMessageToChannel(cm);
    }
    /// <summary>
    /// A banned user can still publish to "Alliance"; every other channel requires Banned to be
    /// false.
    /// </summary>
    public void SendMessageToChannel(ChatMessage cm)
    {
        if (cm.Channel.ChannelName == "Alliance" || !this.ChatConfiguration.Banned) {
            this.ChatClient.PublishMessage(cm.Channel.ChannelId, cm.ToJSON());
        }
    }

    /// <summary>
    /// Subscribes to all joined channels in one call, asking for up to 100 history messages per
    /// channel.
    /// </summary>
    public void JoinChannels(ChatConfiguration config)
    {
        var channels = new List<string>();
        foreach(ChannelConfiguration channel in config.JoinedChannels)
        {
            channels.Add(channel.ChannelId);
        }
        this.ChatClient.Subscribe(channels.ToArray(), 100);
    }

    public void OnApplicationQuit()
    {
       if (this.ChatClient != null) 
       {
           this.ChatClient.Disconnect();
       }
    }

    /// <summary>
    /// IsConnecting is left as it is, so Update restarts the client only if a subscription had
    /// already completed.
    /// </summary>
    public void OnDisconnected()
    {
        this.IsConnected = false;
    }

    

    /// <summary>
    /// Uses the same echo-then-publish path as the other senders, with the update kind and
    /// parameter in MessageArgs.
    /// </summary>
    public void SendGuildUpdateToChannel(ChannelConfiguration channel, string type, string updateParam)
    {
        ChatMessage cm = new ChatMessage();
        cm.Type = "GUILD_UPDATE";
        cm.MessageArgs = new Dictionary<string, string>();
        cm.MessageArgs["raw"] = "guildUpdate";
        cm.MessageArgs["updateType"] = type;
        cm.MessageArgs["updateParam"] = updateParam;
        cm.Channel = channel;
        cm.SentOn = (long) ServiceLocator.time.gameTime;
        cm.ReceivedOn = cm.SentOn;
        cm.Language = GameConstants.CurrentLanguage.ToString();

        ServiceLocator.Chat.ReceiveMessage(cm, true);

        SendMessageToChannel(cm);
    }

    public void OnChatStateChange(ChatState state)
    {
    }

    /// <summary>
    /// This is the only place that clears IsConnecting, which lets Update restart the client after
    /// a later disconnect.
    /// </summary>
    public void OnSubscribed(string[] channels, bool[] results)
    {
        IsConnected = true;
        this.IsConnecting = false;
        InitializeView();
        CheckForAutoSendMessages();
    }

    public void PollForNewMessages() {
    }

    public void CheckForAutoSendMessages() {
    }



    public void OnUnsubscribed(string[] channels)
    {
    }

    public void OnGetMessages(string channelId, string[] senders, object[] messages)
    {
       
    }

    public void OnPrivateMessage(string sender, object message, string channelName)
    {
    
    }

    public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
    {
        UnityEngine.Debug.LogWarning("status: "+ string.Format("{0} is {1}. Msg:{2}", user, status, message));
    }

    public void MuteUser(string userId) {
        
    }

    public bool IsMutedUser(string userId) {
        return false;
    }
}
