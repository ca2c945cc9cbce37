// Stand-in settings and records of the PlayFab title's servers that the real service keeps out of the client's sight:
// whether the service can be reached (Offline: every call answers ConnectionError, as the SDK does without a network),
// the account recovery mails sent, and the push registration token each account holds.
using System.Collections.Generic;

namespace PlayFab
{
    public static class PlayFabStandIn
    {
        public static bool Offline { get; set; } = System.Environment.GetEnvironmentVariable("EVOLUTION_PLAYFAB_OFFLINE") == "1";

        /// <summary>The addresses the account recovery mails went to, oldest first.</summary>
        public static IReadOnlyList<string> RecoveryMails => PlayFabServer.RecoveryMails;

        public static string PushToken(string playFabId) => PlayFabServer.ById(playFabId)?.PushToken;
    }
}
