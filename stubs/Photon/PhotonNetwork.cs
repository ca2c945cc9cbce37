// Stand-in for Photon PUN 1 (PhotonNetwork, rooms, players, PunBehaviour callbacks): one client per process and a room
// server kept in memory, or with the server setting in the shared server folder (ServerFolder), where the clients of two
// processes meet. Each frame the client's service (PhotonHandler) delivers the room's new events and players' arrivals
// and leavings; a player whose process stopped serving is dropped. Callbacks reach every PunBehaviour, as PUN's do.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ExitGames.Client.Photon;
using Newtonsoft.Json;

public enum LobbyType : byte { Default = 0, SqlLobby = 2 }

public enum DisconnectCause { ExceptionOnConnect, DisconnectByServerTimeout, InvalidAuthentication }

public enum CustomAuthenticationType : byte { Custom = 0, Steam = 1, Facebook = 2, None = byte.MaxValue }

public static class ErrorCode
{
    public const int JoinFailedWithRejoinerNotFound = 32748;
    public const int GameDoesNotExist = 32758;
    public const int NoRandomMatchFound = 32760;
    public const int GameClosed = 32764;
    public const int GameFull = 32765;
    public const int GameIdAlreadyExists = 32766;
}

public class AuthenticationValues
{
    private readonly Dictionary<string, string> _parameters = new Dictionary<string, string>();
    public CustomAuthenticationType AuthType = CustomAuthenticationType.None;
    public string UserId;

    public string AuthGetParameters => string.Join("&", _parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
    public void AddAuthParameter(string key, string value) => _parameters[key] = value;
    internal string Get(string key) => _parameters.TryGetValue(key, out string value) ? value : null;
}

public class TypedLobby
{
    public string Name = "";
    public LobbyType Type;

    public TypedLobby() { }
    public TypedLobby(string name, LobbyType type) { Name = name ?? ""; Type = type; }
}

public class RoomOptions
{
    public byte MaxPlayers;
    public int PlayerTtl;
    public int EmptyRoomTtl;
    public bool IsVisible = true;
    public bool IsOpen = true;
    public bool PublishUserId;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby;
}

public class RaiseEventOptions
{
    public bool ForwardToWebhook;
}

public class ServerSettings
{
    public string AppID = "";
    public string ChatAppID = "";
}

public class PhotonPlayer
{
    [JsonProperty] public int ID { get; internal set; } = -1;
    public string NickName { get; set; } = "";
    [JsonProperty] public string UserId { get; internal set; }
    public Hashtable CustomProperties { get; } = new Hashtable();
    [JsonProperty] internal DateTime LeftAt;
    [JsonProperty] internal DateTime LastSeen;

    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        foreach (KeyValuePair<object, object> p in propertiesToSet)
        {
            if (p.Value == null) CustomProperties.Remove(p.Key);
            else CustomProperties[p.Key] = p.Value;
        }
        // Only a change to the local player reaches the server, and only while in a room. A change
        // to any other player stays in this process's copy, and no properties-changed callback is
        // raised. PUN syncs such changes to every client and calls
        // OnPhotonPlayerPropertiesChanged.
        if (this == PhotonNetwork.player) PhotonNetwork.Changed();
    }
}

public class Room
{
    private bool _isOpen = true, _isVisible = true;

    [JsonProperty] public string Name { get; internal set; }
    [JsonProperty] public byte MaxPlayers { get; internal set; }
    public bool IsOpen { get => _isOpen; set { _isOpen = value; PhotonNetwork.Changed(); } }
    public bool IsVisible { get => _isVisible; set { _isVisible = value; PhotonNetwork.Changed(); } }
    public Hashtable CustomProperties { get; } = new Hashtable();
    [JsonIgnore] public int PlayerCount => Players.Count;

    [JsonProperty] internal TypedLobby Lobby;
    [JsonProperty] internal string[] LobbyProperties;
    [JsonProperty] internal int PlayerTtl;
    [JsonProperty] internal int NextActor = 1;
    [JsonProperty] internal readonly List<PhotonPlayer> Players = new List<PhotonPlayer>();
    [JsonProperty] internal readonly List<PhotonPlayer> Inactive = new List<PhotonPlayer>();
    [JsonProperty] internal readonly List<RoomEvent> Events = new List<RoomEvent>();
}

/// <summary>An event raised in a room, kept in the room's event log until the room is gone.</summary>
internal class RoomEvent
{
    public byte Code;
    public Hashtable Content;
    public int Sender;
}

/// <summary>PUN's service object: runs the client's service each frame and leaves the room when the program quits.</summary>
internal class PhotonHandler : UnityEngine.MonoBehaviour
{
    private void Update() => PhotonNetwork.Service();
    private void OnApplicationQuit() => PhotonNetwork.Disconnect();
}

// PUN's ServerConnection enum is declared in the game's own assembly (src/Photon/PhotonEnums.cs), which this one can't
// see; PhotonNetwork.Server holds the server's name and compares equal to that enum's value of the same name.
public readonly struct ServerConnectionValue
{
    public readonly string Name;

    internal ServerConnectionValue(string name) { Name = name; }

    public static bool operator ==(ServerConnectionValue a, Enum b) => b != null && a.Name == b.ToString();
    public static bool operator !=(ServerConnectionValue a, Enum b) => !(a == b);
    public override bool Equals(object o) => o is Enum e ? this == e : o is ServerConnectionValue v && v.Name == Name;
    public override int GetHashCode() => Name?.GetHashCode() ?? 0;
    public override string ToString() => Name;
}

public static class PhotonNetwork
{
    public delegate void EventCallback(byte eventCode, object content, int senderId);

    private const string STORE = "photon";
    // A player whose process served nothing for this long (it was stopped) is dropped from the room
    private const double DROP_SECONDS = 10;
    private static readonly ServerConnectionValue MasterServer = new ServerConnectionValue("MasterServer");
    private static readonly ServerConnectionValue GameServer = new ServerConnectionValue("GameServer");
    private static readonly List<Room> s_rooms = new List<Room>();
    private static readonly Regex s_clause = new Regex(@"^\s*(\w+)\s*(>=|<=|<>|!=|=|>|<)\s*'?(.*?)'?\s*$");
    private static string s_lastRoom;
    private static string s_roomName;
    private static int s_eventCursor;
    private static List<int> s_knownPlayers = new List<int>();
    private static DateTime s_lastBeat;
    private static PhotonHandler s_handler;

    public static EventCallback OnEventCall;
    public static ServerSettings PhotonServerSettings = new ServerSettings();
    public static AuthenticationValues AuthValues;

    public static bool connected { get; private set; }
    public static ServerConnectionValue Server { get; private set; } = MasterServer;
    public static Room room { get; private set; }
    public static PhotonPlayer player { get; } = new PhotonPlayer();
    public static string playerName { get => player.NickName; set => player.NickName = value ?? ""; }
    public static PhotonPlayer[] otherPlayers => room == null ? new PhotonPlayer[0] : room.Players.Where(p => p != player).ToArray();
    public static int countOfRooms => Read(() => Rooms().Count);
    public static int countOfPlayersInRooms => Read(() => Rooms().Sum(r => r.PlayerCount));

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (connected) return false;
        Connect();
        // OnConnectedToMaster reaches the behaviours before this call returns, as do the room
        // callbacks of the calls below. gameVersion is ignored. In PUN these callbacks come in a
        // later frame, once the server answers, and clients of different game versions never meet.
        Send(b => b.OnConnectedToMaster());
        return true;
    }

    public static void Disconnect()
    {
        if (!connected) return;
        if (room != null) Write(() => Leave(true));
        connected = false;
        Send(b => b.OnDisconnectedFromPhoton());
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!connected || room != null) return false;
        roomName = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
        bool created = Write(() => FindRoom(roomName) == null && Enter(Create(roomName, roomOptions, typedLobby)));
        if (!created) Send(b => b.OnPhotonCreateRoomFailed(new object[] { ErrorCode.GameIdAlreadyExists, "A game with this name already exists." }));
        else Entered(true);
        return true;
    }

    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!connected || room != null) return false;
        bool created = false;
        object[] failed = Write(() =>
        {
            Room r = FindRoom(roomName);
            created = r == null;
            return created ? Enter(Create(roomName, roomOptions, typedLobby)) : Join(r);
        }) as object[];
        if (failed != null) Send(b => b.OnPhotonJoinRoomFailed(failed));
        else Entered(created);
        return true;
    }

    // Rooms are searched oldest first, which is what the FillRoom mode the game asks for does.
    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, Enum matchingType, TypedLobby typedLobby, string sqlLobbyFilter, string[] expectedUsers = null)
    {
        if (!connected || room != null) return false;
        // matchingType and expectedUsers are ignored, whereas PUN reserves slots for
        // expectedUsers. expectedCustomRoomProperties is matched against all of a room's
        // properties here, while Photon matches only the properties the room lists for its lobby.
        TypedLobby lobby = typedLobby ?? new TypedLobby();
        object failed = Write(() =>
        {
            Room found = Rooms().FirstOrDefault(r => r.IsOpen && r.IsVisible && r.Lobby.Name == lobby.Name && r.Lobby.Type == lobby.Type
                && (r.MaxPlayers == 0 || r.PlayerCount < r.MaxPlayers) && (expectedMaxPlayers == 0 || r.MaxPlayers == expectedMaxPlayers)
                && (expectedCustomRoomProperties == null || expectedCustomRoomProperties.All(p => Equals(r.CustomProperties[p.Key], p.Value)))
                && MatchesFilter(r, sqlLobbyFilter));
            return found == null ? new object[] { ErrorCode.NoRandomMatchFound, "No match found" } : Join(found);
        });
        if (failed is object[] random && (int)random[0] == ErrorCode.NoRandomMatchFound) Send(b => b.OnPhotonRandomJoinFailed(random));
        else if (failed is object[] join) Send(b => b.OnPhotonJoinRoomFailed(join));
        else Entered(false);
        return true;
    }

    public static bool ReJoinRoom(string roomName)
    {
        if (!connected || room != null) return false;
        object failed = Write<object>(() =>
        {
            Room r = FindRoom(roomName);
            PhotonPlayer old = r?.Inactive.FirstOrDefault(p => p.UserId == player.UserId);
            if (old == null) return new object[] { r == null ? ErrorCode.GameDoesNotExist : ErrorCode.JoinFailedWithRejoinerNotFound, "Can't rejoin " + roomName };
            r.Inactive.Remove(old);
            player.ID = old.ID;
            return Enter(r);
        });
        if (failed is object[] join) Send(b => b.OnPhotonJoinRoomFailed(join));
        else Entered(false);
        return true;
    }

    public static bool ReconnectAndRejoin()
    {
        if (connected || s_lastRoom == null) return false;
        Connect();
        return ReJoinRoom(s_lastRoom);
    }

    public static bool LeaveRoom(bool becomeInactive = true)
    {
        if (room == null) return false;
        string left = room.Name;
        Write(() => Leave(becomeInactive));
        if (!becomeInactive) PlayFab.PlayFabServer.LeftRoom(player.UserId, left);
        Send(b => b.OnLeftRoom());
        Send(b => b.OnConnectedToMaster());
        return true;
    }

    // Events go to the room's other actors (PUN's default receivers) through the room's event log.
    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
    {
        if (room == null) return false;
        string roomName = room.Name;
        bool raised = Write(() =>
        {
            if (room == null) return false;
            // Content that is not a Hashtable is stored as null, and sendReliable is ignored. PUN
            // delivers any content type it can serialize, reliably or not as asked.
            room.Events.Add(new RoomEvent { Code = eventCode, Content = eventContent as Hashtable, Sender = player.ID });
            return true;
        });
        if (raised && options != null && options.ForwardToWebhook) PlayFab.PlayFabServer.EventRaised(player.UserId, roomName, eventCode, eventContent as Hashtable);
        return raised;
    }

    internal static Room FindRoom(string name) => Read(() => Rooms().FirstOrDefault(r => r.Name == name));

    /// <summary>The client's service, each frame: its beat in the room, the players that came and went, the new events.</summary>
    internal static void Service()
    {
        if (!connected || room == null) return;
        var arrived = new List<PhotonPlayer>();
        var left = new List<PhotonPlayer>();
        var events = new List<RoomEvent>();
        ServerFolder.Use(STORE, Load, Save, () =>
        {
            bool changed = false;
            if (room == null) return false;
            DateTime now = DateTime.UtcNow;
            if ((now - s_lastBeat).TotalSeconds >= 1)
            {
                player.LastSeen = s_lastBeat = now;
                changed = ServerFolder.Shared;
            }
            foreach (PhotonPlayer gone in room.Players.Where(p => p != player && ServerFolder.Shared && (now - p.LastSeen).TotalSeconds > DROP_SECONDS).ToList())
            {
                room.Players.Remove(gone);
                if (room.PlayerTtl != 0) room.Inactive.Add(gone);
                gone.LeftAt = now;
                changed = true;
            }
            arrived.AddRange(room.Players.Where(p => p != player && !s_knownPlayers.Contains(p.ID)));
            left.AddRange(s_knownPlayers.Where(id => room.Players.All(p => p.ID != id))
                .Select(id => room.Inactive.FirstOrDefault(p => p.ID == id) ?? Departed(id)).Where(p => p != null));
            s_knownPlayers = room.Players.Select(p => p.ID).ToList();
            events.AddRange(room.Events.Skip(s_eventCursor).Where(e => e.Sender != player.ID));
            s_eventCursor = room.Events.Count;
            return changed;
        });
        foreach (PhotonPlayer p in arrived) Send(b => b.OnPhotonPlayerConnected(p));
        foreach (PhotonPlayer p in left) Send(b => b.OnPhotonPlayerDisconnected(p));
        foreach (RoomEvent e in events)
        {
            // A handler on an object that has been destroyed (a previous run's backend) is not called
            foreach (EventCallback handler in OnEventCall?.GetInvocationList() ?? new Delegate[0])
            {
                if (!(handler.Target is UnityEngine.Object owner) || owner) handler(e.Code, e.Content, e.Sender);
            }
        }
    }

    /// <summary>The local player or room changed a property: the change goes to the server.</summary>
    internal static void Changed()
    {
        if (room != null) Write(() => true);
    }

    private static readonly Dictionary<int, PhotonPlayer> s_departed = new Dictionary<int, PhotonPlayer>();
    private static PhotonPlayer Departed(int id) => s_departed.TryGetValue(id, out PhotonPlayer p) ? p : null;

    private static void Connect()
    {
        connected = true;
        Server = MasterServer;
        player.UserId = AuthValues?.UserId ?? AuthValues?.Get("username") ?? Guid.NewGuid().ToString();
        if (!s_handler)
        {
            var go = new UnityEngine.GameObject("PhotonMono");
            UnityEngine.Object.DontDestroyOnLoad(go);
            s_handler = go.AddComponent<PhotonHandler>();
        }
    }

    private static Room Create(string name, RoomOptions options, TypedLobby lobby)
    {
        // EmptyRoomTtl and PublishUserId are never read. A room with no actors and no inactive
        // actors is removed at once, where Photon keeps it for EmptyRoomTtl milliseconds. Every
        // player's UserId is stored in the shared state, where Photon shows it to others only with
        // PublishUserId.
        options = options ?? new RoomOptions();
        Room r = new Room
        {
            Name = name, MaxPlayers = options.MaxPlayers, PlayerTtl = options.PlayerTtl,
            Lobby = lobby ?? new TypedLobby(), LobbyProperties = options.CustomRoomPropertiesForLobby ?? new string[0]
        };
        r.IsOpen = options.IsOpen;
        r.IsVisible = options.IsVisible;
        if (options.CustomRoomProperties != null)
        {
            foreach (KeyValuePair<object, object> p in options.CustomRoomProperties) r.CustomProperties[p.Key] = p.Value;
        }
        s_rooms.Add(r);
        return r;
    }

    private static object Join(Room r)
    {
        if (!r.IsOpen) return new object[] { ErrorCode.GameClosed, "Game closed" };
        if (r.MaxPlayers > 0 && r.PlayerCount >= r.MaxPlayers) return new object[] { ErrorCode.GameFull, "Game full" };
        return Enter(r);
    }

    // The player takes its place in the room (on the server); Entered then tells this process's behaviours.
    private static bool Enter(Room r)
    {
        if (player.ID < 0) player.ID = r.NextActor++;
        player.LastSeen = s_lastBeat = DateTime.UtcNow;
        r.Players.Add(player);
        room = r;
        s_roomName = r.Name;
        s_eventCursor = r.Events.Count;
        s_knownPlayers = r.Players.Select(p => p.ID).ToList();
        return true;
    }

    private static void Entered(bool created)
    {
        Server = GameServer;
        s_lastRoom = null;
        if (created) Send(b => b.OnCreatedRoom());
        Send(b => b.OnJoinedRoom());
    }

    private static bool Leave(bool becomeInactive)
    {
        if (room != null)
        {
            room.Players.Remove(player);
            if (becomeInactive && room.PlayerTtl != 0)
            {
                room.Inactive.Add(new PhotonPlayer { ID = player.ID, UserId = player.UserId, NickName = player.NickName, LeftAt = DateTime.UtcNow });
            }
            s_lastRoom = becomeInactive ? room.Name : null;
        }
        room = null;
        s_roomName = null;
        player.ID = -1;
        Server = MasterServer;
        return true;
    }

    // A room lives while it has actors; inactive actors stay for the room's PlayerTtl (milliseconds, negative: for ever).
    private static List<Room> Rooms()
    {
        foreach (Room r in s_rooms)
        {
            r.Inactive.RemoveAll(p => r.PlayerTtl >= 0 && (DateTime.UtcNow - p.LeftAt).TotalMilliseconds > r.PlayerTtl);
        }
        s_rooms.RemoveAll(r => r != room && r.Players.Count == 0 && r.Inactive.Count == 0);
        return s_rooms;
    }

    // SQL lobby filter: "KEY op VALUE" clauses joined by AND, over the properties the room shows in its lobby.
    private static bool MatchesFilter(Room r, string filter)
    {
        if (string.IsNullOrWhiteSpace(filter)) return true;
        // Only AND is parsed, and the keys are any names the room lists for its lobby. Photon's
        // SQL lobby also takes OR, parentheses and other SQL operators over its fixed C0 to C9
        // lobby keys.
        foreach (string clause in Regex.Split(filter, @"\s+AND\s+", RegexOptions.IgnoreCase))
        {
            Match m = s_clause.Match(clause);
            string key = m.Groups[1].Value, text = m.Groups[3].Value;
            object value = m.Success && r.LobbyProperties.Contains(key) ? r.CustomProperties[key] : null;
            if (value == null) return false;
            int c = !(value is string) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)
                ? Convert.ToDouble(value, CultureInfo.InvariantCulture).CompareTo(number)
                : string.CompareOrdinal(value.ToString(), text);
            bool ok = m.Groups[2].Value switch { "=" => c == 0, "<>" or "!=" => c != 0, ">=" => c >= 0, "<=" => c <= 0, ">" => c > 0, _ => c < 0 };
            if (!ok) return false;
        }
        return true;
    }

    // The server's state: read (and written after the call) through the shared server folder when the setting is on.
    private static T Read<T>(Func<T> work)
    {
        T result = default;
        ServerFolder.Use(STORE, Load, Save, () => { result = work(); return false; });
        return result;
    }

    private static T Write<T>(Func<T> work)
    {
        T result = default;
        ServerFolder.Use(STORE, Load, Save, () => { result = work(); return true; });
        return result;
    }

    private static string Save() => JsonConvert.SerializeObject(s_rooms, ServerFolder.Settings);

    // The rooms as the server has them; this client's own player in its room stays the one object PhotonNetwork.player.
    private static void Load(string json)
    {
        foreach (PhotonPlayer p in room?.Players ?? new List<PhotonPlayer>()) s_departed[p.ID] = p;
        s_rooms.Clear();
        s_rooms.AddRange(JsonConvert.DeserializeObject<List<Room>>(json ?? "[]", ServerFolder.Settings) ?? new List<Room>());
        room = s_rooms.FirstOrDefault(r => r.Name == s_roomName);
        int mine = room == null ? -1 : room.Players.FindIndex(p => p.ID == player.ID && p.UserId == player.UserId);
        if (mine >= 0)
        {
            player.LastSeen = room.Players[mine].LastSeen;
            room.Players[mine] = player;
        }
        else if (room != null)
        {
            room = null;
            s_roomName = null;
            player.ID = -1;
            Server = MasterServer;
        }
    }

    private static void Send(Action<Photon.PunBehaviour> callback)
    {
        // Only PunBehaviour subclasses get callbacks. PUN 1 calls the method by name on any
        // MonoBehaviour that declares it.
        foreach (Photon.PunBehaviour b in UnityEngine.Object.FindObjectsOfType<Photon.PunBehaviour>())
        {
            if (b) callback(b);
        }
    }
}

namespace Photon
{
    public class PunBehaviour : UnityEngine.MonoBehaviour
    {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
        public virtual void OnDisconnectedFromPhoton() { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
    }
}
