// Stand-in for Photon Chat (ExitGames.Client.Photon.Chat): clients in this process share in-memory public channels;
// a published message reaches every client subscribed to its channel (the sender too) on that client's next Service().
using System.Collections.Generic;
using System.Linq;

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
        private static readonly List<ChatClient> s_connected = new List<ChatClient>();
        private readonly IChatClientListener _listener;
        private readonly List<KeyValuePair<string, KeyValuePair<string, object>>> _incoming = new List<KeyValuePair<string, KeyValuePair<string, object>>>();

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
            s_connected.Add(this);
            _listener.OnConnected();
            return true;
        }

        public void Disconnect()
        {
            if (!s_connected.Remove(this)) return;
            PublicChannels.Clear();
            _incoming.Clear();
            SetState(ChatState.Disconnected);
            _listener.OnDisconnected();
        }

        public bool Subscribe(string[] channels)
        {
            if (!CanChat || channels == null) return false;
            foreach (string name in channels.Where(c => !PublicChannels.ContainsKey(c))) PublicChannels[name] = new ChatChannel(name);
            _listener.OnSubscribed(channels, channels.Select(c => true).ToArray());
            return true;
        }

        public bool PublishMessage(string channelName, object message)
        {
            if (!CanChat || !PublicChannels.ContainsKey(channelName)) return false;
            foreach (ChatClient client in s_connected.Where(c => c.PublicChannels.ContainsKey(channelName)))
            {
                client._incoming.Add(new KeyValuePair<string, KeyValuePair<string, object>>(channelName, new KeyValuePair<string, object>(UserId, message)));
            }
            return true;
        }

        public void Service()
        {
            var batch = _incoming.ToList();
            _incoming.Clear();
            foreach (var channel in batch.GroupBy(m => m.Key))
            {
                if (!PublicChannels.TryGetValue(channel.Key, out ChatChannel target)) continue;
                string[] senders = channel.Select(m => m.Value.Key).ToArray();
                object[] messages = channel.Select(m => m.Value.Value).ToArray();
                target.Add(senders, messages);
                _listener.OnGetMessages(channel.Key, senders, messages);
            }
        }

        private void SetState(ChatState state)
        {
            State = state;
            _listener.OnChatStateChange(state);
        }
    }
}
