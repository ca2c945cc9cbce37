// Stand-in for the PlayFab title's servers being one server for every client on this machine: with the server setting
// (ServerFolder) the accounts, messages, private games and started games are read from the shared server folder before
// each call and written after it; without it they stay in this process's memory.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PlayFab
{
    internal static partial class PlayFabServer
    {
        private const string STORE = "playfab";

        private class SharedState
        {
            public List<PlayFabAccount> Accounts = new List<PlayFabAccount>();
            public List<ServerMessage> Messages = new List<ServerMessage>();
            public List<CustomGame> CustomGames = new List<CustomGame>();
            public Dictionary<string, object> StartStates = new Dictionary<string, object>();
            public List<string> RecoveryMails = new List<string>();
        }

        /// <summary>Answers one call of a client on the server's current state.</summary>
        public static T Shared<T>(Func<T> call)
        {
            T result = default;
            ServerFolder.Use(STORE, Load, Save, () => { result = call(); return true; });
            return result;
        }

        private static string Save() => JsonConvert.SerializeObject(new SharedState
        {
            Accounts = s_accounts, Messages = s_messages, CustomGames = s_customGames, StartStates = s_startStates, RecoveryMails = RecoveryMails
        }, ServerFolder.Settings);

        // The session's player stays the same account, now read from the server
        private static void Load(string json)
        {
            string me = Player?.Id;
            SharedState state = JsonConvert.DeserializeObject<SharedState>(json ?? "{}", ServerFolder.Settings) ?? new SharedState();
            Replace(s_accounts, state.Accounts);
            Replace(s_messages, state.Messages);
            Replace(s_customGames, state.CustomGames);
            s_startStates.Clear();
            foreach (KeyValuePair<string, object> s in state.StartStates) s_startStates[s.Key] = s.Value;
            Replace(RecoveryMails, state.RecoveryMails);
            Player = me == null ? null : ById(me);
        }

        // Free online games: the virtual currency "MP", a deposit on a new account; its recharge time is reported as a day,
        // and no recharge is made
        private const string FREE_GAMES = "MP";
        private const int FREE_GAMES_DEPOSIT = 3;
        private const int FREE_GAME_RECHARGE_SECONDS = 24 * 60 * 60;

        private static Dictionary<string, ClientModels.VirtualCurrencyRechargeTime> RechargeTimes(PlayFabAccount a) =>
            new Dictionary<string, ClientModels.VirtualCurrencyRechargeTime>
            {
                [FREE_GAMES] = new ClientModels.VirtualCurrencyRechargeTime { SecondsToRecharge = FREE_GAME_RECHARGE_SECONDS }
            };

        // A matchmade game uses one free game of each of its players who has one left
        private static void UseFreeGames(string roomName)
        {
            if (s_customGames.Exists(g => g.GameId == roomName)) return;
            foreach (PhotonPlayer p in PhotonNetwork.FindRoom(roomName).Players)
            {
                PlayFabAccount a = ById(p.UserId);
                if (a != null && a.VirtualCurrency.TryGetValue(FREE_GAMES, out int games) && games > 0) a.VirtualCurrency[FREE_GAMES] = games - 1;
            }
        }

        private static void Replace<T>(List<T> list, List<T> items)
        {
            list.Clear();
            list.AddRange(items);
        }
    }
}
