// Stand-in for the PlayFab title's servers: accounts (email, username, password, display name, linked devices), user and
// read-only data, statistics, friends and messages, kept in memory for this process. Title data comes from the shipped
// PlayFab/TitleData.json next to the program, when there is one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using PlayFab.Json;
using PlayFab.SharedModels;

namespace PlayFab
{
    internal class PlayFabFault : Exception
    {
        public readonly PlayFabErrorCode Code;
        public PlayFabFault(PlayFabErrorCode code, string message) : base(message) { Code = code; }
    }

    internal class PlayFabAccount
    {
        public string Id, Email, Username, Password, DisplayName, ContactEmail, PhotonToken, PushToken;
        public DateTime LastSeen;
        public uint DataVersion, ReadOnlyDataVersion;
        public readonly Dictionary<LoginIdentityProvider, string> Links = new Dictionary<LoginIdentityProvider, string>();
        public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
        public readonly Dictionary<string, string> ReadOnlyData = new Dictionary<string, string>();
        public readonly Dictionary<string, int> Statistics = new Dictionary<string, int>();
        public readonly Dictionary<string, int> VirtualCurrency = new Dictionary<string, int>();
        public readonly List<string> Friends = new List<string>();
        public readonly List<string> Mute = new List<string>();
        public readonly List<string> Declined = new List<string>();
        public readonly List<JsonObject> Invitations = new List<JsonObject>();
    }

    internal static partial class PlayFabServer
    {
        /// <summary>
        /// Accounts live only in this list, so every account, link and piece of data is gone when
        /// the process ends.
        /// </summary>
        private static readonly List<PlayFabAccount> s_accounts = new List<PlayFabAccount>();
        private static readonly Regex s_email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        // The title's profanity filter for display names (a short word list)
        private static readonly Regex s_profane = new Regex(@"fuck|shit|cunt|bitch|asshole|bastard", RegexOptions.IgnoreCase);
        private static Dictionary<string, string> s_titleData;
        private static readonly string[] s_profanity = { "fuck", "shit", "cunt", "bitch", "asshole", "bastard" };

        public static readonly List<string> RecoveryMails = new List<string>();

        public static PlayFabAccount Player { get; private set; }

        public static Dictionary<string, string> TitleData => s_titleData ?? (s_titleData = LoadTitleData());

        private static Dictionary<string, string> LoadTitleData()
        {
            var data = new Dictionary<string, string>();
            string path = Path.Combine(AppContext.BaseDirectory, "PlayFab", "TitleData.json");
            if (!File.Exists(path)) return data;
            using (JsonTextReader reader = new JsonTextReader(new StringReader(File.ReadAllText(path))) { DateParseHandling = DateParseHandling.None })
            {
                foreach (JProperty p in JObject.Load(reader).Properties())
                {
                    data[p.Name] = p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString(Formatting.None);
                }
            }
            return data;
        }

        // Accounts
        public static PlayFabAccount ById(string id) => s_accounts.FirstOrDefault(a => a.Id == id);
        private static PlayFabAccount ByEmail(string email) => s_accounts.FirstOrDefault(a => Same(a.Email, email));
        private static bool Same(string a, string b) => a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        private static PlayFabAccount NewAccount()
        {
            // Ids are sequential: the first account gets 0x10000001, written as 16 hex digits,
            // 0000000010000001, the next 0000000010000002.
            var account = new PlayFabAccount { Id = (0x10000000L + s_accounts.Count + 1).ToString("X16"), LastSeen = DateTime.UtcNow };
            account.Statistics["elo"] = 1500;
            if (int.TryParse(TitleData.TryGetValue("MaxRankingTotal", out string rank) ? rank : null, out int ranking)) account.Statistics["ranking"] = ranking;
            account.VirtualCurrency[FREE_GAMES] = FREE_GAMES_DEPOSIT;
            s_accounts.Add(account);
            return account;
        }

        private static void CheckEmail(string email)
        {
            if (string.IsNullOrEmpty(email) || !s_email.IsMatch(email)) throw new PlayFabFault(PlayFabErrorCode.InvalidEmailAddress, "Email address is not valid.");
        }

        private static void CheckPassword(string password)
        {
            if (string.IsNullOrEmpty(password) || password.Length < 6 || password.Length > 100) throw new PlayFabFault(PlayFabErrorCode.InvalidPassword, "Password must be between 6 and 100 characters.");
        }

        private static void CheckDisplayName(string name, PlayFabAccount self)
        {
            if (string.IsNullOrEmpty(name) || name.Length < 3 || name.Length > 25) throw new PlayFabFault(PlayFabErrorCode.InvalidParams, "DisplayName must be between 3 and 25 characters.");
            if (s_profanity.Any(w => name.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0)) throw new PlayFabFault(PlayFabErrorCode.ProfaneDisplayName, "Profane display name");
            if (s_accounts.Any(a => a != self && Same(a.DisplayName, name))) throw new PlayFabFault(PlayFabErrorCode.NameNotAvailable, "Name not available");
            if (s_profane.IsMatch(name)) throw new PlayFabFault(PlayFabErrorCode.ProfaneDisplayName, "Display name is profane");
        }

        /// <summary>
        /// RequireBothUsernameAndEmail is ignored and no username is stored, unlike the service,
        /// which by default rejects a registration without a username.
        /// </summary>
        public static RegisterPlayFabUserResult Register(RegisterPlayFabUserRequest request)
        {
            CheckEmail(request.Email);
            CheckPassword(request.Password);
            if (ByEmail(request.Email) != null) throw new PlayFabFault(PlayFabErrorCode.EmailAddressNotAvailable, "Email address not available");
            string name = string.IsNullOrEmpty(request.DisplayName) ? null : request.DisplayName;
            if (name != null) CheckDisplayName(name, null);
            Player = NewAccount();
            Player.Email = request.Email;
            Player.Password = request.Password;
            Player.DisplayName = name;
            return new RegisterPlayFabUserResult { PlayFabId = Player.Id };
        }

        public static LoginResult LoginWithEmail(string email, string password, GetPlayerCombinedInfoRequestParams info)
        {
            PlayFabAccount account = ByEmail(email) ?? throw new PlayFabFault(PlayFabErrorCode.AccountNotFound, "User not found");
            if (account.Password != password) throw new PlayFabFault(PlayFabErrorCode.InvalidEmailOrPassword, "Invalid email address or password");
            return LoginAs(account, false, info);
        }

        /// <summary>
        /// The key is matched as the raw string the client sent (a Steam ticket, device id or
        /// access token); nothing validates it with the provider, so a new ticket for the same
        /// Steam user is a different identity here.
        /// </summary>
        public static LoginResult LoginWith(LoginIdentityProvider provider, string key, bool? createAccount, GetPlayerCombinedInfoRequestParams info)
        {
            if (string.IsNullOrEmpty(key)) throw new PlayFabFault(PlayFabErrorCode.InvalidParams, provider + " identity is missing.");
            PlayFabAccount account = LinkedTo(provider, key);
            bool created = account == null;
            if (created)
            {
                if (createAccount != true) throw new PlayFabFault(PlayFabErrorCode.AccountNotFound, "User not found");
                account = NewAccount();
                account.Links[provider] = key;
            }
            return LoginAs(account, created, info);
        }

        private static LoginResult LoginAs(PlayFabAccount account, bool created, GetPlayerCombinedInfoRequestParams info)
        {
            Player = account;
            account.LastSeen = DateTime.UtcNow;
            return new LoginResult { PlayFabId = account.Id, NewlyCreated = created, InfoResultPayload = Payload(account, info) };
        }

        private static GetPlayerCombinedInfoResultPayload Payload(PlayFabAccount a, GetPlayerCombinedInfoRequestParams p)
        {
            if (p == null) return null;
            var payload = new GetPlayerCombinedInfoResultPayload();
            if (p.GetUserAccountInfo) payload.AccountInfo = AccountInfo(a);
            if (p.GetPlayerProfile) payload.PlayerProfile = Profile(a, p.ProfileConstraints ?? new PlayerProfileViewConstraints { ShowDisplayName = true });
            if (p.GetTitleData) payload.TitleData = GetTitleData(p.TitleDataKeys);
            if (p.GetPlayerStatistics) payload.PlayerStatistics = Statistics(a, null);
            if (p.GetUserData) { payload.UserData = Records(a.Data, null); payload.UserDataVersion = a.DataVersion; }
            if (p.GetUserReadOnlyData) { payload.UserReadOnlyData = Records(a.ReadOnlyData, null); payload.UserReadOnlyDataVersion = a.ReadOnlyDataVersion; }
            if (p.GetUserVirtualCurrency)
            {
                payload.UserVirtualCurrency = new Dictionary<string, int>(a.VirtualCurrency);
                payload.UserVirtualCurrencyRechargeTimes = RechargeTimes(a);
            }
            return payload;
        }

        private static UserAccountInfo AccountInfo(PlayFabAccount a) =>
            new UserAccountInfo { PlayFabId = a.Id, TitleInfo = new UserTitleInfo { DisplayName = a.DisplayName }, PrivateInfo = new UserPrivateAccountInfo { Email = a.Email } };

        private static PlayerProfileModel Profile(PlayFabAccount a, PlayerProfileViewConstraints show) => new PlayerProfileModel
        {
            DisplayName = show.ShowDisplayName ? a.DisplayName : null,
            ContactEmailAddresses = !show.ShowContactEmailAddresses ? null : a.ContactEmail == null ? new List<ContactEmailInfoModel>()
                : new List<ContactEmailInfoModel> { new ContactEmailInfoModel { EmailAddress = a.ContactEmail } },
            LinkedAccounts = show.ShowLinkedAccounts ? a.Links.Keys.Select(k => new LinkedPlatformAccountModel { Platform = k }).ToList() : null,
            Statistics = show.ShowStatistics ? a.Statistics.Select(s => new StatisticModel { Name = s.Key, Value = s.Value }).ToList() : null
        };

        public static AddUsernamePasswordResult AddUsernamePassword(AddUsernamePasswordRequest request)
        {
            if (string.IsNullOrEmpty(request.Username) || request.Username.Length < 3 || request.Username.Length > 20)
                throw new PlayFabFault(PlayFabErrorCode.InvalidUsername, "Username must be between 3 and 20 characters.");
            CheckEmail(request.Email);
            CheckPassword(request.Password);
            if (Player.Username != null || Player.Email != null) throw new PlayFabFault(PlayFabErrorCode.AccountAlreadyLinked, "This account already has a username and password.");
            if (ByEmail(request.Email) != null) throw new PlayFabFault(PlayFabErrorCode.EmailAddressNotAvailable, "Email address not available");
            if (s_accounts.Any(a => Same(a.Username, request.Username))) throw new PlayFabFault(PlayFabErrorCode.UsernameNotAvailable, "Username not available");
            Player.Username = request.Username;
            Player.Email = request.Email;
            Player.Password = request.Password;
            return new AddUsernamePasswordResult();
        }

        public static AddOrUpdateContactEmailResult SetContactEmail(string email)
        {
            CheckEmail(email);
            Player.ContactEmail = email;
            return new AddOrUpdateContactEmailResult();
        }

        public static SendAccountRecoveryEmailResult SendRecoveryEmail(string email)
        {
            PlayFabAccount account = ByEmail(email) ?? throw new PlayFabFault(PlayFabErrorCode.AccountNotFound, "User not found");
            // No mail is sent; the account's stored address is appended to RecoveryMails, which
            // callers can inspect instead.
            RecoveryMails.Add(account.Email);
            return new SendAccountRecoveryEmailResult();
        }

        public static UpdateUserTitleDisplayNameResult SetDisplayName(string name)
        {
            CheckDisplayName(name, Player);
            Player.DisplayName = name;
            return new UpdateUserTitleDisplayNameResult { DisplayName = name };
        }

        public static GetAccountInfoResult GetAccountInfo(GetAccountInfoRequest request)
        {
            PlayFabAccount account = request.PlayFabId != null ? ById(request.PlayFabId)
                : request.Email != null ? ByEmail(request.Email)
                : request.TitleDisplayName != null ? s_accounts.FirstOrDefault(a => Same(a.DisplayName, request.TitleDisplayName)) : Player;
            if (account == null) throw new PlayFabFault(PlayFabErrorCode.AccountNotFound, "User not found");
            return new GetAccountInfoResult { AccountInfo = AccountInfo(account) };
        }

        private static PlayFabAccount LinkedTo(LoginIdentityProvider provider, string key) =>
            s_accounts.FirstOrDefault(a => a.Links.TryGetValue(provider, out string linked) && linked == key);

        public static TResult Link<TResult>(LoginIdentityProvider provider, string key) where TResult : PlayFabResultCommon, new()
        {
            if (string.IsNullOrEmpty(key)) throw new PlayFabFault(PlayFabErrorCode.InvalidParams, provider + " identity is missing.");
            PlayFabAccount owner = LinkedTo(provider, key);
            if (owner != null && owner != Player) throw new PlayFabFault(PlayFabErrorCode.LinkedAccountAlreadyClaimed, "Linked account already claimed");
            if (Player.Links.ContainsKey(provider)) throw new PlayFabFault(PlayFabErrorCode.AccountAlreadyLinked, "Account already linked");
            Player.Links[provider] = key;
            return new TResult();
        }

        public static TResult Unlink<TResult>(LoginIdentityProvider provider) where TResult : PlayFabResultCommon, new()
        {
            if (!Player.Links.Remove(provider)) throw new PlayFabFault(PlayFabErrorCode.AccountNotLinked, "Account not linked");
            return new TResult();
        }

        // Title data (the shipped file's and the started games), user data and statistics
        public static Dictionary<string, string> GetTitleData(List<string> keys) =>
            TitleData.Append(StartedGames()).Where(d => keys == null || keys.Count == 0 || keys.Contains(d.Key)).ToDictionary(d => d.Key, d => d.Value);

        private static Dictionary<string, UserDataRecord> Records(Dictionary<string, string> data, List<string> keys) =>
            data.Where(d => keys == null || keys.Count == 0 || keys.Contains(d.Key)).ToDictionary(d => d.Key, d => new UserDataRecord { Value = d.Value });

        // IfChangedFromDataVersion: the data comes back only when the server's version is newer than the caller's.
        public static GetUserDataResult GetUserData(Dictionary<string, string> data, uint version, GetUserDataRequest request) => new GetUserDataResult
        {
            DataVersion = version,
            Data = request.IfChangedFromDataVersion.HasValue && version <= request.IfChangedFromDataVersion.Value
                ? new Dictionary<string, UserDataRecord>() : Records(data, request.Keys)
        };

        public static uint UpdateUserData(Dictionary<string, string> changes)
        {
            foreach (KeyValuePair<string, string> change in changes ?? new Dictionary<string, string>())
            {
                if (change.Value == null) Player.Data.Remove(change.Key);
                else Player.Data[change.Key] = change.Value;
            }
            return ++Player.DataVersion;
        }

        public static List<StatisticValue> Statistics(PlayFabAccount a, List<string> names) =>
            a.Statistics.Where(s => names == null || names.Count == 0 || names.Contains(s.Key)).Select(s => new StatisticValue { StatisticName = s.Key, Value = s.Value }).ToList();

        private static int Stat(PlayFabAccount a, string name) => a != null && a.Statistics.TryGetValue(name, out int value) ? value : 0;

        // Friends (one-way, as PlayFab's are)
        public static GetFriendsListResult GetFriends(PlayerProfileViewConstraints show) => new GetFriendsListResult
        {
            Friends = Player.Friends.Select(ById).Where(f => f != null)
                .Select(f => new FriendInfo { FriendPlayFabId = f.Id, Profile = show == null ? null : Profile(f, show) }).ToList()
        };

        public static AddFriendResult AddFriend(string id)
        {
            PlayFabAccount friend = ById(id) ?? throw new PlayFabFault(PlayFabErrorCode.AccountNotFound, "User not found");
            if (friend == Player) throw new PlayFabFault(PlayFabErrorCode.InvalidParams, "A player can't add themselves as a friend.");
            if (Player.Friends.Contains(id)) throw new PlayFabFault(PlayFabErrorCode.UsersAlreadyFriends, "Users are already friends");
            Player.Friends.Add(id);
            return new AddFriendResult();
        }

        public static RemoveFriendResult RemoveFriend(string id)
        {
            if (ById(id) == null) throw new PlayFabFault(PlayFabErrorCode.AccountNotFound, "User not found");
            Player.Friends.Remove(id);
            return new RemoveFriendResult();
        }
    }
}
