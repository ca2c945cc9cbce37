// Stand-in for the PlayFab title's CloudScript functions: each keeps what it is given in the in-memory server and answers
// the smallest result that the game's client reads (its FunctionResult comes back as PlayFab.Json objects).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using PlayFab.Json;

namespace PlayFab
{
    internal static partial class PlayFabServer
    {
        private class ServerMessage
        {
            public string From, To, Text;
            public DateTime Time;
            public bool Read;
        }

        private class CustomGame
        {
            public string GameId, HostId;
            public List<string> Slots;
        }

        private static readonly List<ServerMessage> s_messages = new List<ServerMessage>();
        private static readonly List<CustomGame> s_customGames = new List<CustomGame>();
        private static readonly Dictionary<string, object> s_startStates = new Dictionary<string, object>();

        private static readonly Dictionary<string, Func<PlayFabAccount, JObject, object>> s_functions = new Dictionary<string, Func<PlayFabAccount, JObject, object>>
        {
            ["heartbeat"] = Heartbeat,
            ["registerSPGame"] = RegisterSPGame,
            ["updateCreatureUnlockData"] = (me, p) => { me.ReadOnlyData["creatureData"] = (string)p["json"]; me.ReadOnlyDataVersion++; return new { }; },
            ["updateAvatar"] = UpdateAvatar,
            ["getPlayerData"] = (me, p) => new { player = Friend(Account((string)p["id"])) },
            ["mutePlayer"] = MutePlayer,
            ["getInbox"] = GetInbox,
            ["sendPrivateMessage"] = SendPrivateMessage,
            ["startCustomGame"] = StartCustomGame,
            ["declineCustomGame"] = DeclineCustomGame,
            ["getBiome"] = GetBiome,
            ["playerLeft"] = PlayerLeft,
            ["startGame"] = StartGame,
            // The title built a rejoin's RestartState from the room's events forwarded to its webhooks; this server keeps none, so it refuses the call
            ["rejoinGame"] = (me, p) => throw new CallRefused(PlayFabErrorCode.InvalidParams, "The server keeps no game state to rejoin room " + (string)p["room"])
        };

        // A refusal of the call itself (the client's error callback), not an error of the function's script
        private class CallRefused : PlayFabFault
        {
            public CallRefused(PlayFabErrorCode code, string message) : base(code, message) { }
        }

        public static ExecuteCloudScriptResult ExecuteCloudScript(string name, object parameter)
        {
            // Only Error and FunctionResult are filled here. PlayFab's result also carries the
            // function's name, revision, logs and execution times.
            var result = new ExecuteCloudScriptResult();
            if (name == null || !s_functions.TryGetValue(name, out Func<PlayFabAccount, JObject, object> function))
            {
                result.Error = new ScriptExecutionError { Error = "CloudScriptNotFound", Message = "No function named " + name + " was found to execute" };
                return result;
            }
            try
            {
                result.FunctionResult = PlayFabSimpleJson.FromObject(function(Player, JObject.FromObject(parameter ?? new object())));
            }
            catch (PlayFabFault fault) when (!(fault is CallRefused))
            {
                result.Error = new ScriptExecutionError { Error = "JavascriptException", Message = fault.Message, StackTrace = "at handlers." + name };
            }
            return result;
        }

        private static PlayFabAccount Account(string id) => ById(id) ?? throw new PlayFabFault(PlayFabErrorCode.AccountNotFound, "User not found: " + id);
        private static string TitleValue(string key) => TitleData.TryGetValue(key, out string value) ? value : null;
        private static string DataValue(PlayFabAccount a, string key) => a != null && a.Data.TryGetValue(key, out string value) ? value : null;
        private static int DataInt(PlayFabAccount a, string key) => int.TryParse(DataValue(a, key), out int value) ? value : 0;
        private static string Stamp(DateTime time) => time.ToString("o", CultureInfo.InvariantCulture);

        private static bool Online(PlayFabAccount a) =>
            (DateTime.UtcNow - a.LastSeen).TotalSeconds < (double.TryParse(TitleValue("OfflineTime"), NumberStyles.Float, CultureInfo.InvariantCulture, out double s) ? s : 300);

        private static object Friend(PlayFabAccount a) => new
        {
            PlayFabID = a.Id, DisplayName = a.DisplayName, PlayerAvatar = Stat(a, "playerAvatar"), PlayerColor = Stat(a, "playerColor"), Elo = Stat(a, "elo"),
            Ranking = Stat(a, "ranking"), Points = Stat(a, "points"), Wins = Stat(a, "winsTotal"), Busy = Stat(a, "busy") > 0, Online = Online(a)
        };

        // The "heartbeat" statistic is the UTC time as yMMddHHmm (the year's last digit), which the friends list reads back.
        private static object Heartbeat(PlayFabAccount me, JObject p)
        {
            me.LastSeen = DateTime.UtcNow;
            me.Statistics["heartbeat"] = int.Parse(me.LastSeen.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture).Substring(3));
            string other = (string)p["player"];
            if (other != null) MarkRead(me, other);
            var receivers = s_messages.Where(m => m.To == me.Id || m.From == me.Id).Select(m => m.To == me.Id ? m.From : m.To).Distinct().Select(id =>
            {
                PlayFabAccount a = ById(id);
                ServerMessage last = Conversation(me.Id, id).Last();
                int unread = s_messages.Count(m => m.From == id && m.To == me.Id && !m.Read);
                return new
                {
                    Unread = unread, Sender = id, DisplayName = a?.DisplayName, PlayerAvatar = Stat(a, "playerAvatar"), PlayerColor = Stat(a, "playerColor"),
                    Message = last.Text, Time = Stamp(last.Time), Mute = me.Mute.Contains(id)
                };
            }).ToList();
            return new
            {
                stats = new
                {
                    Elo = Stat(me, "elo"), Ranking = Stat(me, "ranking"), Points = Stat(me, "points"), WinsTotal = Stat(me, "winsTotal"), WinStreak = Stat(me, "winStreak"),
                    Games = me.VirtualCurrency.TryGetValue("MP", out int games) ? games : 0
                },
                invitations = me.Invitations,
                declined = me.Declined,
                mailbox = new { Unread = receivers.Sum(r => r.Unread), Receivers = receivers },
                inbox = other == null ? new object[0] : Inbox(me.Id, other),
                mute = me.Mute
            };
        }

        // The profile picture and colour are statistics (friends' lists read them); both avatars are also the player's data.
        private static object UpdateAvatar(PlayFabAccount me, JObject p)
        {
            me.Statistics["playerAvatar"] = (int?)p["player"] ?? 0;
            me.Statistics["playerColor"] = (int?)p["playerColor"] ?? 0;
            me.Data["profile_picture"] = me.Statistics["playerAvatar"].ToString(CultureInfo.InvariantCulture);
            me.Data["profile_color"] = me.Statistics["playerColor"].ToString(CultureInfo.InvariantCulture);
            me.Data["badge_avatar"] = ((int?)p["selected"] ?? 0).ToString(CultureInfo.InvariantCulture);
            me.Data["badge_avatar_color"] = ((int?)p["color"] ?? 0).ToString(CultureInfo.InvariantCulture);
            me.DataVersion++;
            return new { };
        }

        // A single-player game the client found worth ranking (a win over AIs of the player's level): a point, and a rank up
        // (a lower number) for every PointsToRanking points, down to MaxRankingSingle; from the first rank two points do.
        private static object RegisterSPGame(PlayFabAccount me, JObject p)
        {
            int total = int.Parse(TitleValue("MaxRankingTotal") ?? "24", CultureInfo.InvariantCulture);
            int single = int.Parse(TitleValue("MaxRankingSingle") ?? "13", CultureInfo.InvariantCulture);
            int perRank = int.Parse(TitleValue("PointsToRanking") ?? "4", CultureInfo.InvariantCulture);
            int ranking = me.Statistics.ContainsKey("ranking") ? Stat(me, "ranking") : total;
            int points = Stat(me, "points") + 1;
            if (ranking == total && points >= 2)
            {
                ranking--;
                points = 0;
            }
            while (points >= perRank)
            {
                points = ranking > single ? points - perRank : 0;
                ranking = Math.Max(single, ranking - 1);
            }
            me.Statistics["ranking"] = ranking;
            me.Statistics["points"] = points;
            me.Statistics["gamesTotal"] = Stat(me, "gamesTotal") + 1;
            return new { };
        }

        // Messages
        private static IEnumerable<ServerMessage> Conversation(string a, string b) =>
            s_messages.Where(m => (m.From == a && m.To == b) || (m.From == b && m.To == a)).OrderBy(m => m.Time);

        private static object[] Inbox(string me, string other) =>
            Conversation(me, other).Select(m => (object)new { Sender = m.From, Message = m.Text, Time = Stamp(m.Time) }).ToArray();

        private static void MarkRead(PlayFabAccount me, string sender)
        {
            foreach (ServerMessage m in s_messages.Where(m => m.From == sender && m.To == me.Id)) m.Read = true;
        }

        private static object GetInbox(PlayFabAccount me, JObject p)
        {
            string sender = (string)p["sender"] ?? throw new PlayFabFault(PlayFabErrorCode.InvalidParams, "sender is missing");
            MarkRead(me, sender);
            return new { sender, inbox = Inbox(me.Id, sender) };
        }

        private static object SendPrivateMessage(PlayFabAccount me, JObject p)
        {
            PlayFabAccount target = Account((string)p["target"]);
            s_messages.Add(new ServerMessage { From = me.Id, To = target.Id, Text = (string)p["text"] ?? "", Time = DateTime.UtcNow });
            return new { };
        }

        private static object MutePlayer(PlayFabAccount me, JObject p)
        {
            string id = (string)p["id"];
            me.Mute.Remove(id);
            if ((bool?)p["mute"] == true) me.Mute.Add(id);
            return new { };
        }

        // Private games: the host's invitation goes to each invited player; an "AI|Difficulty|Personality" entry is an AI seat.
        // The game's room is named "CS" + the UTC time, as the host's client names the room it opens.
        private static object StartCustomGame(PlayFabAccount me, JObject p)
        {
            int seats = Math.Max(0, Math.Min(3, ((int?)p["count"] ?? 1) - 1));
            var game = new CustomGame
            {
                GameId = "CS" + DateTime.UtcNow.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture), HostId = me.Id,
                Slots = new[] { "one", "two", "three" }.Take(seats).Select(k => (string)p[k] ?? "").ToList()
            };
            s_customGames.RemoveAll(g => g.HostId == me.Id);
            s_customGames.Add(game);
            me.Declined.Clear();
            var invitation = new JsonObject
            {
                ["HostID"] = me.Id, ["HostName"] = me.DisplayName ?? "", ["HostAvatar"] = Stat(me, "playerAvatar"), ["HostColor"] = Stat(me, "playerColor"),
                ["GameID"] = game.GameId, ["Time"] = Stamp(DateTime.UtcNow)
            };
            string[] places = { "One", "Two", "Three" };
            for (int i = 0; i < places.Length; i++)
            {
                string id = i < game.Slots.Count ? game.Slots[i] : "";
                string[] ai = id.StartsWith("AI|", StringComparison.Ordinal) ? id.Split('|') : null;
                PlayFabAccount a = ai == null ? ById(id) : null;
                invitation["Player" + places[i] + "ID"] = id;
                invitation["Player" + places[i] + "Name"] = a?.DisplayName ?? "";
                invitation["Player" + places[i] + "Avatar"] = Stat(a, "playerAvatar");
                invitation["Player" + places[i] + "Color"] = Stat(a, "playerColor");
                invitation["Player" + places[i] + "Difficulty"] = ai != null && ai.Length > 1 ? ai[1] : "";
                invitation["Player" + places[i] + "Personality"] = ai != null && ai.Length > 2 ? ai[2] : "";
            }
            foreach (PlayFabAccount invited in game.Slots.Select(ById).Where(a => a != null && a != me))
            {
                invited.Invitations.RemoveAll(i => Equals(i["HostID"], me.Id));
                invited.Invitations.Add(invitation);
            }
            return new { game = game.GameId };
        }

        private static object DeclineCustomGame(PlayFabAccount me, JObject p)
        {
            string gameId = (string)p["game"];
            JsonObject invitation = me.Invitations.FirstOrDefault(i => Equals(i["GameID"], gameId));
            if (invitation != null)
            {
                me.Invitations.Remove(invitation);
                ById(invitation["HostID"] as string)?.Declined.Add(me.Id);
            }
            return new { };
        }

        // Entering a game's room answers its biome (the host's "biome" option for a private game) and uses up the invitation.
        private static object GetBiome(PlayFabAccount me, JObject p)
        {
            string room = (string)p["roomName"];
            me.Invitations.RemoveAll(i => Equals(i["GameID"], room));
            CustomGame game = s_customGames.FirstOrDefault(g => g.GameId == room);
            return new { biome = game == null ? 0 : DataInt(ById(game.HostId), "biome") };
        }

        // The start of a game, made once per room and answered to each of its players: the room's humans (the host first and
        // the invited seats in order for a private game) and AI seats, the "standard" deck shuffled, a random first player.
        private static object StartGame(PlayFabAccount me, JObject p)
        {
            string roomName = (string)p["roomName"];
            if (!s_startStates.TryGetValue(roomName ?? "", out object state))
            {
                state = s_startStates[roomName] = NewStartState(PhotonNetwork.FindRoom(roomName) ?? throw new PlayFabFault(PlayFabErrorCode.InvalidParams, "No room " + roomName));
                UseFreeGames(roomName);
                foreach (PhotonPlayer pl in PhotonNetwork.FindRoom(roomName).Players) SetMatchmade(ById(pl.UserId), roomName);
                foreach (PlayFabAccount a in s_accounts) a.Invitations.RemoveAll(i => Equals(i["GameID"], roomName));
            }
            return new { updating = false, startState = state };
        }

        // The title's admin tool reads the started games from title data: each room's start state under its name.
        private const string ADMIN_GAMES = "EvoAdminGames";

        private static KeyValuePair<string, string> StartedGames() => new KeyValuePair<string, string>(ADMIN_GAMES, JsonConvert.SerializeObject(s_startStates));

        // A started game is the "matchmade" room of each of its players (read at login: the client offers to rejoin it) until
        // the player reaches its end, leaves it for good or abandons it (playerLeft without a seat); a seat dropped by the host keeps it.
        private const string MATCHMADE = "matchmade";

        private static void SetMatchmade(PlayFabAccount a, string roomName)
        {
            if (a == null) return;
            if (roomName == null) a.ReadOnlyData.Remove(MATCHMADE);
            else a.ReadOnlyData[MATCHMADE] = roomName;
            a.ReadOnlyDataVersion++;
        }

        private static object PlayerLeft(PlayFabAccount me, JObject p)
        {
            if (p["playerNumber"] == null) LeftGame(me, (string)p["room"]);
            return new { };
        }

        private static void LeftGame(PlayFabAccount a, string roomName)
        {
            if (a != null && a.ReadOnlyData.TryGetValue(MATCHMADE, out string room) && room == roomName) SetMatchmade(a, null);
        }

        /// <summary>Photon's leave webhook: a player who left a room for good (not inactive) has left its game.</summary>
        internal static void LeftRoom(string userId, string roomName) => Shared(() => { LeftGame(ById(userId), roomName); return true; });

        // Photon's event webhook (events raised with ForwardToWebhook): a client ready at the game's last phase (the game's
        // EVENT_CLIENT_PHASE_READY, 4, with its phase "ph" GAME_END, 7) has finished the game, no longer its game to resume.
        private const byte EVENT_CLIENT_PHASE_READY = 4;
        private const int PHASE_GAME_END = 7;

        internal static void EventRaised(string userId, string roomName, byte code, ExitGames.Client.Photon.Hashtable content)
        {
            if (code == EVENT_CLIENT_PHASE_READY && content?["ph"] is int phase && phase == PHASE_GAME_END) LeftRoom(userId, roomName);
        }

        private static object NewStartState(Room room)
        {
            CustomGame game = s_customGames.FirstOrDefault(g => g.GameId == room.Name);
            PlayFabAccount host = game == null ? null : ById(game.HostId);
            IEnumerable<string> seats = game != null ? new[] { game.HostId }.Concat(game.Slots) : room.Players.OrderBy(pl => pl.ID).Select(pl => pl.UserId);
            var players = new List<object>();
            foreach (string seat in seats)
            {
                string[] ai = seat.StartsWith("AI|", StringComparison.Ordinal) ? seat.Split('|') : null;
                PhotonPlayer human = ai == null ? room.Players.FirstOrDefault(pl => pl.UserId == seat) : null;
                PlayFabAccount a = human == null ? null : ById(human.UserId);
                if (ai != null) players.Add(new { Type = "AI", Difficulty = ai.Length > 1 ? ai[1] : "", Personality = ai.Length > 2 ? ai[2] : "" });
                else if (human != null) players.Add(new
                {
                    Type = "Human", Name = human.NickName, PID = human.UserId, Avatar = Prop(human, "badge_avatar"), AvatarColor = DataInt(a, "badge_avatar_color"),
                    PlayerAvatar = Prop(human, "profile_picture"), PlayerColor = Prop(human, "profile_color"),
                    Ranking = Stat(a, "ranking"), Wins = Stat(a, "winsTotal"), Elo = Stat(a, "elo")
                });
            }
            List<int> deck = Shuffled(DeckSize("standard"));
            var reshuffle = new List<int>();
            if (players.Count == 2)
            {
                int count = Math.Min(int.TryParse(TitleValue("TwoPlayerCards"), out int n) ? n : 60, deck.Count);
                reshuffle = deck.GetRange(deck.Count - count, count);
                deck.RemoveRange(deck.Count - count, count);
            }
            else
            {
                // More than two players reshuffle their discard pile in this order.
                reshuffle = Shuffled(deck.Count);
            }
            int turnTime = DataInt(host, "turn_time");
            return new
            {
                DeckName = "standard", StartingPlayer = UnityEngine.Random.Range(0, players.Count),
                SimulPlay = (host != null ? DataValue(host, "simul_play") : TitleValue("MatchmadeSimulPlay"))?.ToLowerInvariant() == "true",
                FoodCardTime = turnTime, TraitsTime = turnTime, ShuffleOrder = deck, ReshuffleOrder = reshuffle, Players = players
            };
        }

        private static int Prop(PhotonPlayer player, string key) => player.CustomProperties[key] is int value ? value : 0;

        // The server's deck is the game's own deck list (a header line, then one line per card).
        private static int DeckSize(string deck)
        {
            var file = UnityEngine.Resources.Load<UnityEngine.TextAsset>("DeckData/" + deck);
            if (file == null) return 0;
            int lines = 0;
            using (var reader = new StringReader(file.text))
            {
                while (reader.Peek() > 0 && reader.ReadLine() != null) lines++;
            }
            return Math.Max(0, lines - 1);
        }

        private static List<int> Shuffled(int count)
        {
            List<int> order = Enumerable.Range(0, count).ToList();
            for (int i = count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                (order[i], order[j]) = (order[j], order[i]);
            }
            return order;
        }
    }
}
