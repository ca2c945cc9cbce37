// Stand-in for Photon PUN 1 (PhotonNetwork, rooms, players, PunBehaviour callbacks): one in-process client and an
// in-memory room server. Nothing connects to a network; callbacks reach every PunBehaviour at once, as PUN's messages do.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ExitGames.Client.Photon;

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
    public int ID { get; internal set; } = -1;
    public string NickName { get; set; } = "";
    public string UserId { get; internal set; }
    public Hashtable CustomProperties { get; } = new Hashtable();
    internal DateTime LeftAt;

    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        foreach (KeyValuePair<object, object> p in propertiesToSet)
        {
            if (p.Value == null) CustomProperties.Remove(p.Key);
            else CustomProperties[p.Key] = p.Value;
        }
    }
}

public class Room
{
    public string Name { get; internal set; }
    public byte MaxPlayers { get; internal set; }
    public bool IsOpen { get; set; } = true;
    public bool IsVisible { get; set; } = true;
    public Hashtable CustomProperties { get; } = new Hashtable();
    public int PlayerCount => Players.Count;

    internal TypedLobby Lobby;
    internal string[] LobbyProperties;
    internal int PlayerTtl;
    internal int NextActor = 1;
    internal readonly List<PhotonPlayer> Players = new List<PhotonPlayer>();
    internal readonly List<PhotonPlayer> Inactive = new List<PhotonPlayer>();
    internal readonly List<object[]> Events = new List<object[]>();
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

    private static readonly ServerConnectionValue MasterServer = new ServerConnectionValue("MasterServer");
    private static readonly ServerConnectionValue GameServer = new ServerConnectionValue("GameServer");
    private static readonly List<Room> s_rooms = new List<Room>();
    private static readonly Regex s_clause = new Regex(@"^\s*(\w+)\s*(>=|<=|<>|!=|=|>|<)\s*'?(.*?)'?\s*$");
    private static string s_lastRoom;

    public static EventCallback OnEventCall;
    public static ServerSettings PhotonServerSettings = new ServerSettings();
    public static AuthenticationValues AuthValues;

    public static bool connected { get; private set; }
    public static ServerConnectionValue Server { get; private set; } = MasterServer;
    public static Room room { get; private set; }
    public static PhotonPlayer player { get; } = new PhotonPlayer();
    public static string playerName { get => player.NickName; set => player.NickName = value ?? ""; }
    public static PhotonPlayer[] otherPlayers => room == null ? new PhotonPlayer[0] : room.Players.Where(p => p != player).ToArray();
    public static int countOfRooms => Rooms().Count;
    public static int countOfPlayersInRooms => Rooms().Sum(r => r.PlayerCount);

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (connected) return false;
        Connect();
        Send(b => b.OnConnectedToMaster());
        return true;
    }

    public static void Disconnect()
    {
        if (!connected) return;
        if (room != null) Leave(true);
        connected = false;
        Send(b => b.OnDisconnectedFromPhoton());
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!connected || room != null) return false;
        roomName = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
        if (FindRoom(roomName) != null) Send(b => b.OnPhotonCreateRoomFailed(new object[] { ErrorCode.GameIdAlreadyExists, "A game with this name already exists." }));
        else Enter(Create(roomName, roomOptions, typedLobby), true);
        return true;
    }

    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!connected || room != null) return false;
        Room r = FindRoom(roomName);
        if (r == null) Enter(Create(roomName, roomOptions, typedLobby), true);
        else Join(r);
        return true;
    }

    // Rooms are searched oldest first, which is what the FillRoom mode the game asks for does.
    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, Enum matchingType, TypedLobby typedLobby, string sqlLobbyFilter, string[] expectedUsers = null)
    {
        if (!connected || room != null) return false;
        TypedLobby lobby = typedLobby ?? new TypedLobby();
        Room found = Rooms().FirstOrDefault(r => r.IsOpen && r.IsVisible && r.Lobby.Name == lobby.Name && r.Lobby.Type == lobby.Type
            && (r.MaxPlayers == 0 || r.PlayerCount < r.MaxPlayers) && (expectedMaxPlayers == 0 || r.MaxPlayers == expectedMaxPlayers)
            && (expectedCustomRoomProperties == null || expectedCustomRoomProperties.All(p => Equals(r.CustomProperties[p.Key], p.Value)))
            && MatchesFilter(r, sqlLobbyFilter));
        if (found == null) Send(b => b.OnPhotonRandomJoinFailed(new object[] { ErrorCode.NoRandomMatchFound, "No match found" }));
        else Join(found);
        return true;
    }

    public static bool ReJoinRoom(string roomName)
    {
        if (!connected || room != null) return false;
        Room r = FindRoom(roomName);
        PhotonPlayer old = r?.Inactive.FirstOrDefault(p => p.UserId == player.UserId);
        if (old == null)
        {
            Send(b => b.OnPhotonJoinRoomFailed(new object[] { r == null ? ErrorCode.GameDoesNotExist : ErrorCode.JoinFailedWithRejoinerNotFound, "Can't rejoin " + roomName }));
            return true;
        }
        r.Inactive.Remove(old);
        player.ID = old.ID;
        Enter(r, false);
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
        Leave(becomeInactive);
        Send(b => b.OnLeftRoom());
        Send(b => b.OnConnectedToMaster());
        return true;
    }

    // Events go to the room's other actors (PUN's default receivers); the room keeps them in its event log.
    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
    {
        if (room == null) return false;
        room.Events.Add(new object[] { eventCode, eventContent, player.ID });
        return true;
    }

    internal static Room FindRoom(string name) => Rooms().FirstOrDefault(r => r.Name == name);

    private static void Connect()
    {
        connected = true;
        Server = MasterServer;
        player.UserId = AuthValues?.UserId ?? AuthValues?.Get("username") ?? Guid.NewGuid().ToString();
    }

    private static Room Create(string name, RoomOptions options, TypedLobby lobby)
    {
        options = options ?? new RoomOptions();
        Room r = new Room
        {
            Name = name, MaxPlayers = options.MaxPlayers, IsOpen = options.IsOpen, IsVisible = options.IsVisible, PlayerTtl = options.PlayerTtl,
            Lobby = lobby ?? new TypedLobby(), LobbyProperties = options.CustomRoomPropertiesForLobby ?? new string[0]
        };
        if (options.CustomRoomProperties != null)
        {
            foreach (KeyValuePair<object, object> p in options.CustomRoomProperties) r.CustomProperties[p.Key] = p.Value;
        }
        s_rooms.Add(r);
        return r;
    }

    private static void Join(Room r)
    {
        if (!r.IsOpen) Send(b => b.OnPhotonJoinRoomFailed(new object[] { ErrorCode.GameClosed, "Game closed" }));
        else if (r.MaxPlayers > 0 && r.PlayerCount >= r.MaxPlayers) Send(b => b.OnPhotonJoinRoomFailed(new object[] { ErrorCode.GameFull, "Game full" }));
        else Enter(r, false);
    }

    private static void Enter(Room r, bool created)
    {
        if (player.ID < 0) player.ID = r.NextActor++;
        r.Players.Add(player);
        room = r;
        Server = GameServer;
        s_lastRoom = null;
        if (created) Send(b => b.OnCreatedRoom());
        Send(b => b.OnJoinedRoom());
    }

    private static void Leave(bool becomeInactive)
    {
        room.Players.Remove(player);
        if (becomeInactive && room.PlayerTtl != 0)
        {
            room.Inactive.Add(new PhotonPlayer { ID = player.ID, UserId = player.UserId, NickName = player.NickName, LeftAt = DateTime.UtcNow });
        }
        s_lastRoom = becomeInactive ? room.Name : null;
        room = null;
        player.ID = -1;
        Server = MasterServer;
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

    private static void Send(Action<Photon.PunBehaviour> callback)
    {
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
