// Stand-in for the PlayFab SDK's PlayFabClientAPI: each call is answered at once by the in-memory title server
// (PlayFabServer), calling the result callback, or the error callback with PlayFab's error code.
using System;
using PlayFab.ClientModels;
using PlayFab.SharedModels;

namespace PlayFab
{
    /// <summary>
    /// Each call runs and invokes its callback before returning, unlike the SDK, which sends an
    /// HTTP request and fires the callback later from its update loop, so callers must not count on
    /// code after the call running first.
    /// </summary>
    public static class PlayFabClientAPI
    {
        // Accounts and login
        public static void RegisterPlayFabUser(RegisterPlayFabUserRequest request, Action<RegisterPlayFabUserResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(RegisterPlayFabUser), request, resultCallback, errorCallback, false, () => PlayFabServer.Register(request));
        /// <summary>
        /// The request's TitleId is ignored, as is PlayFabSettings.TitleId; the SDK refuses to send
        /// calls without a title id.
        /// </summary>
        public static void LoginWithEmailAddress(LoginWithEmailAddressRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(LoginWithEmailAddress), request, resultCallback, errorCallback, false, () => PlayFabServer.LoginWithEmail(request.Email, request.Password, request.InfoRequestParameters));
        public static void LoginWithSteam(LoginWithSteamRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(LoginWithSteam), request, resultCallback, errorCallback, false,
                () => PlayFabServer.LoginWith(LoginIdentityProvider.Steam, request.SteamTicket, request.CreateAccount, request.InfoRequestParameters));
        public static void LoginWithIOSDeviceID(LoginWithIOSDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(LoginWithIOSDeviceID), request, resultCallback, errorCallback, false,
                () => PlayFabServer.LoginWith(LoginIdentityProvider.IOSDevice, request.DeviceId, request.CreateAccount, request.InfoRequestParameters));
        public static void LoginWithAndroidDeviceID(LoginWithAndroidDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(LoginWithAndroidDeviceID), request, resultCallback, errorCallback, false,
                () => PlayFabServer.LoginWith(LoginIdentityProvider.AndroidDevice, request.AndroidDeviceId, request.CreateAccount, request.InfoRequestParameters));
        /// <summary>
        /// CreateAccount is always passed as null, so an unknown Facebook token fails with
        /// AccountNotFound instead of creating an account.
        /// </summary>
        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(LoginWithFacebook), request, resultCallback, errorCallback, false,
                () => PlayFabServer.LoginWith(LoginIdentityProvider.Facebook, request.AccessToken, null, null));
        /// <summary>
        /// Returns a fresh random token and ignores PhotonApplicationId; nothing here checks it
        /// against Photon.
        /// </summary>
        public static void GetPhotonAuthenticationToken(GetPhotonAuthenticationTokenRequest request, Action<GetPhotonAuthenticationTokenResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(GetPhotonAuthenticationToken), request, resultCallback, errorCallback, true,
                () => new GetPhotonAuthenticationTokenResult { PhotonCustomAuthenticationToken = PlayFabServer.Player.PhotonToken = Guid.NewGuid().ToString("N") });
        public static void AddUsernamePassword(AddUsernamePasswordRequest request, Action<AddUsernamePasswordResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(AddUsernamePassword), request, resultCallback, errorCallback, true, () => PlayFabServer.AddUsernamePassword(request));
        public static void AddOrUpdateContactEmail(AddOrUpdateContactEmailRequest request, Action<AddOrUpdateContactEmailResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(AddOrUpdateContactEmail), request, resultCallback, errorCallback, true, () => PlayFabServer.SetContactEmail(request.EmailAddress));
        public static void SendAccountRecoveryEmail(SendAccountRecoveryEmailRequest request, Action<SendAccountRecoveryEmailResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(SendAccountRecoveryEmail), request, resultCallback, errorCallback, false, () => PlayFabServer.SendRecoveryEmail(request.Email));
        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(UpdateUserTitleDisplayName), request, resultCallback, errorCallback, true, () => PlayFabServer.SetDisplayName(request.DisplayName));
        public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(GetAccountInfo), request, resultCallback, errorCallback, true, () => PlayFabServer.GetAccountInfo(request));
        public static void AndroidDevicePushNotificationRegistration(AndroidDevicePushNotificationRegistrationRequest request, Action<AndroidDevicePushNotificationRegistrationResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(AndroidDevicePushNotificationRegistration), request, resultCallback, errorCallback, true,
                () => { PlayFabServer.Player.PushToken = request.DeviceToken; return new AndroidDevicePushNotificationRegistrationResult(); });

        // Linked accounts
        public static void LinkSteamAccount(LinkSteamAccountRequest request, Action<LinkSteamAccountResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(LinkSteamAccount), request, resultCallback, errorCallback, true, () => PlayFabServer.Link<LinkSteamAccountResult>(LoginIdentityProvider.Steam, request.SteamTicket));
        public static void UnlinkSteamAccount(UnlinkSteamAccountRequest request, Action<UnlinkSteamAccountResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(UnlinkSteamAccount), request, resultCallback, errorCallback, true, () => PlayFabServer.Unlink<UnlinkSteamAccountResult>(LoginIdentityProvider.Steam));
        public static void LinkIOSDeviceID(LinkIOSDeviceIDRequest request, Action<LinkIOSDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(LinkIOSDeviceID), request, resultCallback, errorCallback, true, () => PlayFabServer.Link<LinkIOSDeviceIDResult>(LoginIdentityProvider.IOSDevice, request.DeviceId));
        public static void UnlinkIOSDeviceID(UnlinkIOSDeviceIDRequest request, Action<UnlinkIOSDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(UnlinkIOSDeviceID), request, resultCallback, errorCallback, true, () => PlayFabServer.Unlink<UnlinkIOSDeviceIDResult>(LoginIdentityProvider.IOSDevice));
        public static void LinkAndroidDeviceID(LinkAndroidDeviceIDRequest request, Action<LinkAndroidDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(LinkAndroidDeviceID), request, resultCallback, errorCallback, true, () => PlayFabServer.Link<LinkAndroidDeviceIDResult>(LoginIdentityProvider.AndroidDevice, request.AndroidDeviceId));
        public static void UnlinkAndroidDeviceID(UnlinkAndroidDeviceIDRequest request, Action<UnlinkAndroidDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(UnlinkAndroidDeviceID), request, resultCallback, errorCallback, true, () => PlayFabServer.Unlink<UnlinkAndroidDeviceIDResult>(LoginIdentityProvider.AndroidDevice));
        public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(LinkFacebookAccount), request, resultCallback, errorCallback, true, () => PlayFabServer.Link<LinkFacebookAccountResult>(LoginIdentityProvider.Facebook, request.AccessToken));
        public static void UnlinkFacebookAccount(UnlinkFacebookAccountRequest request, Action<UnlinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(UnlinkFacebookAccount), request, resultCallback, errorCallback, true, () => PlayFabServer.Unlink<UnlinkFacebookAccountResult>(LoginIdentityProvider.Facebook));

        // Data and statistics
        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(GetTitleData), request, resultCallback, errorCallback, true, () => new GetTitleDataResult { Data = PlayFabServer.GetTitleData(request.Keys) });
        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(GetUserData), request, resultCallback, errorCallback, true, () => PlayFabServer.GetUserData(PlayFabServer.Player.Data, PlayFabServer.Player.DataVersion, request));
        public static void GetUserReadOnlyData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(GetUserReadOnlyData), request, resultCallback, errorCallback, true, () => PlayFabServer.GetUserData(PlayFabServer.Player.ReadOnlyData, PlayFabServer.Player.ReadOnlyDataVersion, request));
        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(UpdateUserData), request, resultCallback, errorCallback, true, () => new UpdateUserDataResult { DataVersion = PlayFabServer.UpdateUserData(request.Data) });
        public static void GetPlayerStatistics(GetPlayerStatisticsRequest request, Action<GetPlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(GetPlayerStatistics), request, resultCallback, errorCallback, true,
                () => new GetPlayerStatisticsResult { Statistics = PlayFabServer.Statistics(PlayFabServer.Player, request.StatisticNames) });

        // Friends
        public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(GetFriendsList), request, resultCallback, errorCallback, true, () => PlayFabServer.GetFriends(request.ProfileConstraints));
        public static void AddFriend(AddFriendRequest request, Action<AddFriendResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(AddFriend), request, resultCallback, errorCallback, true, () => PlayFabServer.AddFriend(request.FriendPlayFabId));
        public static void RemoveFriend(RemoveFriendRequest request, Action<RemoveFriendResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(RemoveFriend), request, resultCallback, errorCallback, true, () => PlayFabServer.RemoveFriend(request.FriendPlayFabId));

        // CloudScript
        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(nameof(ExecuteCloudScript), request, resultCallback, errorCallback, true, () => PlayFabServer.ExecuteCloudScript(request.FunctionName, request.FunctionParameter));

        private static void Call<TResult>(string api, PlayFabRequestCommon request, Action<TResult> resultCallback, Action<PlayFabError> errorCallback, bool needsLogin, Func<TResult> answer)
            where TResult : PlayFabResultCommon
        {
            TResult result;
            try
            {
                if (PlayFabStandIn.Offline) throw new PlayFabFault(PlayFabErrorCode.ConnectionError, "Failed to connect to the server");
                // A missing login reaches the error callback as NotAuthenticated, whereas the SDK
                // throws an exception with this message from the call itself.
                if (needsLogin && PlayFabServer.Player == null) throw new PlayFabFault(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
                result = PlayFabServer.Shared(answer);
            }
            catch (PlayFabFault fault)
            {
                errorCallback?.Invoke(new PlayFabError { ApiEndpoint = "/Client/" + api, Error = fault.Code, ErrorMessage = fault.Message });
                return;
            }
            result.Request = request;
            resultCallback?.Invoke(result);
        }
    }
}
