// Stand-in for the Photon Chat plug-in: a chat client whose channels live in one in-process hub, so what is published on a channel reaches that channel's subscribers on this machine; answers reach the listener from Service(), as Photon's do.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon.Chat
{
	public enum ChatState
	{
		Uninitialized,
		ConnectingToNameServer,
		ConnectedToNameServer,
		Authenticating,
		Authenticated,
		ConnectingToFrontEnd,
		ConnectedToFrontEnd,
		Disconnecting,
		Disconnected
	}

	public static class ChatUserStatus
	{
		public const int Online = 2;
	}

	/// <summary>How a user proves who they are (the game passes none: the user id alone names them).</summary>
	public class AuthenticationValues
	{
	}

	public interface IChatClientListener
	{
		void OnDisconnected();
		void OnConnected();
		void OnChatStateChange(ChatState state);
		void OnGetMessages(string channelName, string[] senders, object[] messages);
		void OnPrivateMessage(string sender, object message, string channelName);
		void OnSubscribed(string[] channels, bool[] results);
		void OnUnsubscribed(string[] channels);
		void OnStatusUpdate(string user, int status, bool gotMessage, object message);
	}

	public class ChatClient
	{
		/// <summary>The channels of this machine: subscribers and the latest messages.</summary>
		class HubChannel
		{
			public readonly List<ChatClient> Subscribers = new List<ChatClient>();
			public readonly List<KeyValuePair<string, object>> History = new List<KeyValuePair<string, object>>();
		}

		const int MaxHistory = 100;
		static readonly Dictionary<string, HubChannel> s_Hub = new Dictionary<string, HubChannel>();

		readonly IChatClientListener m_Listener;
		readonly List<Action> m_Incoming = new List<Action>();
		readonly List<string> m_Subscribed = new List<string>();

		public ChatState State { get; private set; }
		public string UserId { get; private set; }

		public bool CanChat
		{
			get { return State == ChatState.ConnectedToFrontEnd; }
		}

		public string[] SubscribedChannels
		{
			get { lock (s_Hub) { return m_Subscribed.ToArray(); } }
		}

		public ChatClient(IChatClientListener listener)
		{
			m_Listener = listener;
			State = ChatState.Uninitialized;
		}

		/// <summary>
		/// appId, appVersion and authValues are ignored and no server is contacted here, unlike
		/// Photon, which sends the app id and version to its name server and reaches
		/// ConnectedToFrontEnd over several network round trips. In this stub, every state from
		/// ConnectedToNameServer to ConnectedToFrontEnd and then OnConnected all run inside the
		/// next single Service() call.
		/// </summary>
		public bool Connect(string appId, string appVersion, string userId, AuthenticationValues authValues)
		{
			if (State != ChatState.Uninitialized && State != ChatState.Disconnected && State != ChatState.Disconnecting)
			{
				return false;
			}
			UserId = userId;
			State = ChatState.ConnectingToNameServer;
			Enqueue(() =>
			{
				foreach (ChatState step in new[] { ChatState.ConnectedToNameServer, ChatState.Authenticating, ChatState.Authenticated, ChatState.ConnectingToFrontEnd, ChatState.ConnectedToFrontEnd })
				{
					SetState(step);
				}
				m_Listener.OnConnected();
			});
			return true;
		}

		public void Disconnect()
		{
			if (State == ChatState.Uninitialized || State == ChatState.Disconnected || State == ChatState.Disconnecting)
			{
				return;
			}
			lock (s_Hub)
			{
				foreach (string channel in m_Subscribed)
				{
					s_Hub[channel].Subscribers.Remove(this);
				}
				m_Subscribed.Clear();
			}
			State = ChatState.Disconnecting;
			Enqueue(() =>
			{
				SetState(ChatState.Disconnected);
				m_Listener.OnDisconnected();
			});
		}

		/// <summary>Delivers to the listener what arrived since the last call.</summary>
		public void Service()
		{
			List<Action> arrived;
			lock (s_Hub)
			{
				arrived = new List<Action>(m_Incoming);
				m_Incoming.Clear();
			}
			foreach (Action a in arrived)
			{
				a();
			}
		}

		public bool Subscribe(string[] channels, int messagesFromHistory)
		{
			if (!CanChat || channels == null || channels.Length == 0)
			{
				return false;
			}
			List<KeyValuePair<string, List<KeyValuePair<string, object>>>> histories = new List<KeyValuePair<string, List<KeyValuePair<string, object>>>>();
			lock (s_Hub)
			{
				foreach (string name in channels)
				{
					HubChannel channel;
					if (!s_Hub.TryGetValue(name, out channel))
					{
						channel = new HubChannel();
						s_Hub[name] = channel;
					}
					if (!channel.Subscribers.Contains(this))
					{
						channel.Subscribers.Add(this);
						m_Subscribed.Add(name);
					}
					int count = Math.Min(Math.Max(messagesFromHistory, 0), channel.History.Count);
					if (count > 0)
					{
						histories.Add(new KeyValuePair<string, List<KeyValuePair<string, object>>>(name, channel.History.GetRange(channel.History.Count - count, count)));
					}
				}
			}
			string[] subscribed = (string[])channels.Clone();
			bool[] results = new bool[subscribed.Length];
			for (int i = 0; i < results.Length; i++)
			{
				results[i] = true;
			}
			Enqueue(() =>
			{
				m_Listener.OnSubscribed(subscribed, results);
				foreach (var history in histories)
				{
					DeliverMessages(history.Key, history.Value);
				}
			});
			return true;
		}

		/// <summary>Sends the message to every subscriber of the channel, this client included when it is one.</summary>
		public bool PublishMessage(string channelName, object message)
		{
			if (!CanChat || string.IsNullOrEmpty(channelName))
			{
				return false;
			}
			KeyValuePair<string, object> entry = new KeyValuePair<string, object>(UserId, message);
			lock (s_Hub)
			{
				HubChannel channel;
				if (!s_Hub.TryGetValue(channelName, out channel))
				{
					channel = new HubChannel();
					s_Hub[channelName] = channel;
				}
				channel.History.Add(entry);
				if (channel.History.Count > MaxHistory)
				{
					channel.History.RemoveAt(0);
				}
				List<KeyValuePair<string, object>> one = new List<KeyValuePair<string, object>> { entry };
				foreach (ChatClient subscriber in channel.Subscribers)
				{
					ChatClient target = subscriber;
					target.m_Incoming.Add(() => target.DeliverMessages(channelName, one));
				}
			}
			return true;
		}

		/// <summary>No friend list is kept on this machine, so no one is told of the status; false when not connected.</summary>
		public bool SetOnlineStatus(int status)
		{
			return CanChat;
		}

		void DeliverMessages(string channelName, List<KeyValuePair<string, object>> entries)
		{
			string[] senders = new string[entries.Count];
			object[] messages = new object[entries.Count];
			for (int i = 0; i < entries.Count; i++)
			{
				senders[i] = entries[i].Key;
				messages[i] = entries[i].Value;
			}
			m_Listener.OnGetMessages(channelName, senders, messages);
		}

		void SetState(ChatState state)
		{
			State = state;
			m_Listener.OnChatStateChange(state);
		}

		void Enqueue(Action a)
		{
			lock (s_Hub)
			{
				m_Incoming.Add(a);
			}
		}
	}
}
