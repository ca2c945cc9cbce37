// Stand-in for Photon Chat (ExitGames.Client.Photon.Chat): a chat server of public channels kept in memory, or with the
// server setting in the shared server folder (ServerFolder); a published message reaches every client subscribed to its
// channel (the sender too) on that client's next Service(); a new subscriber gets the channel's earlier messages.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace ExitGames.Client.Photon.Chat
{
    public enum ChatState
    {
        Uninitialized, ConnectingToNameServer, ConnectedToNameServer, Authenticating, Authenticated, DisconnectingFromNameServer,
        ConnectingToFrontEnd, ConnectedToFrontEnd, DisconnectingFromFrontEnd, QueuedComingFromFrontEnd, Disconnecting, Disconnected
    }

    public enum CustomAuthenticationType : byte { Custom = 0, Steam = 1, Facebook = 2, None = byte.MaxValue }

    public class AuthenticationValues
    {
        private readonly Dictionary<string, string> _parameters = new Dictionary<string, string>();
        public CustomAuthenticationType AuthType = CustomAuthenticationType.None;
        public string UserId;

        public void AddAuthParameter(string key, string value) => _parameters[key] = value;
    }

    public interface IChatClientListener
    {
        void DebugReturn(DebugLevel level, string message);
        void OnDisconnected();
        void OnConnected();
        void OnChatStateChange(ChatState state);
        void OnGetMessages(string channelName, string[] senders, object[] messages);
        void OnPrivateMessage(string sender, object message, string channelName);
        void OnSubscribed(string[] channels, bool[] results);
        void OnUnsubscribed(string[] channels);
        void OnStatusUpdate(string user, int status, bool gotMessage, object message);
    }

    public class ChatChannel
    {
        public readonly string Name;
        public readonly List<string> Senders = new List<string>();
        public readonly List<object> Messages = new List<object>();

        public ChatChannel(string name) { Name = name; }

        public void Add(string[] senders, object[] messages)
        {
            Senders.AddRange(senders);
            Messages.AddRange(messages);
        }
    }

    public class ChatClient
    {
        private const string STORE = "chat";
        // The chat server's public channels: each channel's messages, oldest first, as (sender, message)
        private static readonly Dictionary<string, List<string[]>> s_channels = new Dictionary<string, List<string[]>>();
        private readonly IChatClientListener _listener;
        private readonly Dictionary<string, int> _read = new Dictionary<string, int>();

        public string ChatRegion = "EU";
        public AuthenticationValues AuthValues;
        public ChatState State { get; private set; } = ChatState.Uninitialized;
        public string UserId => AuthValues?.UserId;
        public bool CanChat => State == ChatState.ConnectedToFrontEnd;
        public readonly Dictionary<string, ChatChannel> PublicChannels = new Dictionary<string, ChatChannel>();

        public ChatClient(IChatClientListener listener, ConnectionProtocol protocol = ConnectionProtocol.Udp) { _listener = listener; }

        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            if (CanChat) return false;
            AuthValues = authValues;
            SetState(ChatState.ConnectedToFrontEnd);
            _listener.OnConnected();
            return true;
        }

        public void Disconnect()
        {
            if (!CanChat) return;
            PublicChannels.Clear();
            _read.Clear();
            SetState(ChatState.Disconnected);
            _listener.OnDisconnected();
        }

        // A new subscriber gets the channel's history on its next Service(), as the chat server sends it.
        public bool Subscribe(string[] channels)
        {
            if (!CanChat || channels == null) return false;
            foreach (string name in channels.Where(c => !PublicChannels.ContainsKey(c)))
            {
                PublicChannels[name] = new ChatChannel(name);
                _read[name] = 0;
            }
            _listener.OnSubscribed(channels, channels.Select(c => true).ToArray());
            return true;
        }

        public bool PublishMessage(string channelName, object message)
        {
            if (!CanChat || !PublicChannels.ContainsKey(channelName)) return false;
            ServerFolder.Use(STORE, Load, Save, () =>
            {
                if (!s_channels.TryGetValue(channelName, out List<string[]> log)) s_channels[channelName] = log = new List<string[]>();
                log.Add(new[] { UserId, message?.ToString() });
                return true;
            });
            return true;
        }

        public void Service()
        {
            var batch = new List<KeyValuePair<string, List<string[]>>>();
            ServerFolder.Use(STORE, Load, Save, () =>
            {
                foreach (string name in PublicChannels.Keys)
                {
                    List<string[]> log = s_channels.TryGetValue(name, out List<string[]> l) ? l : new List<string[]>();
                    if (log.Count > _read[name]) batch.Add(new KeyValuePair<string, List<string[]>>(name, log.Skip(_read[name]).ToList()));
                    _read[name] = log.Count;
                }
                return false;
            });
            foreach (var channel in batch)
            {
                string[] senders = channel.Value.Select(m => m[0]).ToArray();
                object[] messages = channel.Value.Select(m => (object)m[1]).ToArray();
                PublicChannels[channel.Key].Add(senders, messages);
                _listener.OnGetMessages(channel.Key, senders, messages);
            }
        }

        private static void Load(string json)
        {
            s_channels.Clear();
            foreach (var c in JsonConvert.DeserializeObject<Dictionary<string, List<string[]>>>(json)) s_channels[c.Key] = c.Value;
        }

        private static string Save() => JsonConvert.SerializeObject(s_channels);

        private void SetState(ChatState state)
        {
            State = state;
            _listener.OnChatStateChange(state);
        }
    }
}
