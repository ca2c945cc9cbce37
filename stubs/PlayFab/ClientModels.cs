// Stand-in for the PlayFab SDK's PlayFab.ClientModels: the request and result models that the game's client calls use.
using System.Collections.Generic;
using PlayFab.SharedModels;

namespace PlayFab.ClientModels
{
    /// <summary>
    /// Holds five providers, the first being PlayFab with value 0, whereas the SDK's enum lists
    /// many more providers and starts with Unknown, so numeric values do not line up with the
    /// SDK's.
    /// </summary>
    public enum LoginIdentityProvider { PlayFab, Steam, Facebook, IOSDevice, AndroidDevice }

    // Shared data
    public class UserDataRecord { public string Value; }
    public class StatisticValue { public string StatisticName; public int Value; }
    public class StatisticModel { public string Name; public int Value; }
    public class VirtualCurrencyRechargeTime { public int SecondsToRecharge; }
    public class ContactEmailInfoModel { public string EmailAddress; }
    public class LinkedPlatformAccountModel { public LoginIdentityProvider? Platform; public string Username; }
    public class UserPrivateAccountInfo { public string Email; }
    public class UserTitleInfo { public string DisplayName; }
    public class UserAccountInfo { public string PlayFabId; public UserTitleInfo TitleInfo; public UserPrivateAccountInfo PrivateInfo; }

    public class PlayerProfileModel
    {
        public string DisplayName;
        public List<ContactEmailInfoModel> ContactEmailAddresses;
        public List<LinkedPlatformAccountModel> LinkedAccounts;
        public List<StatisticModel> Statistics;
    }

    public class PlayerProfileViewConstraints
    {
        public bool ShowDisplayName;
        public bool ShowContactEmailAddresses;
        public bool ShowLinkedAccounts;
        public bool ShowLocations;
        public bool ShowStatistics;
    }

    public class GetPlayerCombinedInfoRequestParams
    {
        public bool GetUserAccountInfo;
        public bool GetUserData;
        public bool GetUserReadOnlyData;
        public bool GetUserVirtualCurrency;
        public bool GetPlayerStatistics;
        public bool GetPlayerProfile;
        public bool GetTitleData;
        public PlayerProfileViewConstraints ProfileConstraints;
        public List<string> TitleDataKeys;
    }

    public class GetPlayerCombinedInfoResultPayload
    {
        public UserAccountInfo AccountInfo;
        public PlayerProfileModel PlayerProfile;
        public Dictionary<string, string> TitleData;
        public List<StatisticValue> PlayerStatistics;
        public Dictionary<string, UserDataRecord> UserData;
        public uint UserDataVersion;
        public Dictionary<string, UserDataRecord> UserReadOnlyData;
        public uint UserReadOnlyDataVersion;
        public Dictionary<string, int> UserVirtualCurrency;
        public Dictionary<string, VirtualCurrencyRechargeTime> UserVirtualCurrencyRechargeTimes;
    }

    // Accounts and login
    public class RegisterPlayFabUserRequest : PlayFabRequestCommon { public string TitleId; public string Email; public string Password; public string DisplayName; public bool? RequireBothUsernameAndEmail; }
    public class RegisterPlayFabUserResult : PlayFabResultCommon { public string PlayFabId; }
    public class LoginWithEmailAddressRequest : PlayFabRequestCommon { public string TitleId; public string Email; public string Password; public GetPlayerCombinedInfoRequestParams InfoRequestParameters; }
    public class LoginWithSteamRequest : PlayFabRequestCommon { public string TitleId; public string SteamTicket; public bool? CreateAccount; public GetPlayerCombinedInfoRequestParams InfoRequestParameters; }
    public class LoginWithIOSDeviceIDRequest : PlayFabRequestCommon { public string TitleId; public string DeviceId; public string DeviceModel; public string OS; public bool? CreateAccount; public GetPlayerCombinedInfoRequestParams InfoRequestParameters; }
    public class LoginWithAndroidDeviceIDRequest : PlayFabRequestCommon { public string TitleId; public string AndroidDeviceId; public string AndroidDevice; public string OS; public bool? CreateAccount; public GetPlayerCombinedInfoRequestParams InfoRequestParameters; }
    /// <summary>
    /// Has no CreateAccount or InfoRequestParameters, unlike the SDK's request, so a Facebook login
    /// here can only reach an account that already has that token linked.
    /// </summary>
    public class LoginWithFacebookRequest : PlayFabRequestCommon { public string TitleId; public string AccessToken; }
    /// <summary>
    /// Carries no SessionTicket, EntityToken or LastLoginTime, which the SDK's LoginResult returns.
    /// </summary>
    public class LoginResult : PlayFabResultCommon { public string PlayFabId; public bool NewlyCreated; public GetPlayerCombinedInfoResultPayload InfoResultPayload; }
    public class GetPhotonAuthenticationTokenRequest : PlayFabRequestCommon { public string PhotonApplicationId; }
    public class GetPhotonAuthenticationTokenResult : PlayFabResultCommon { public string PhotonCustomAuthenticationToken; }
    public class AddUsernamePasswordRequest : PlayFabRequestCommon { public string Username; public string Email; public string Password; }
    public class AddUsernamePasswordResult : PlayFabResultCommon { }
    public class AddOrUpdateContactEmailRequest : PlayFabRequestCommon { public string EmailAddress; }
    public class AddOrUpdateContactEmailResult : PlayFabResultCommon { }
    public class SendAccountRecoveryEmailRequest : PlayFabRequestCommon { public string TitleId; public string Email; }
    public class SendAccountRecoveryEmailResult : PlayFabResultCommon { }
    public class UpdateUserTitleDisplayNameRequest : PlayFabRequestCommon { public string DisplayName; }
    public class UpdateUserTitleDisplayNameResult : PlayFabResultCommon { public string DisplayName; }
    public class GetAccountInfoRequest : PlayFabRequestCommon { public string PlayFabId; public string Email; public string TitleDisplayName; }
    public class GetAccountInfoResult : PlayFabResultCommon { public UserAccountInfo AccountInfo; }
    public class AndroidDevicePushNotificationRegistrationRequest : PlayFabRequestCommon { public string DeviceToken; }
    public class AndroidDevicePushNotificationRegistrationResult : PlayFabResultCommon { }

    // Linked accounts
    public class LinkSteamAccountRequest : PlayFabRequestCommon { public string SteamTicket; }
    public class LinkSteamAccountResult : PlayFabResultCommon { }
    public class UnlinkSteamAccountRequest : PlayFabRequestCommon { }
    public class UnlinkSteamAccountResult : PlayFabResultCommon { }
    public class LinkIOSDeviceIDRequest : PlayFabRequestCommon { public string DeviceId; public string DeviceModel; public string OS; }
    public class LinkIOSDeviceIDResult : PlayFabResultCommon { }
    public class UnlinkIOSDeviceIDRequest : PlayFabRequestCommon { }
    public class UnlinkIOSDeviceIDResult : PlayFabResultCommon { }
    public class LinkAndroidDeviceIDRequest : PlayFabRequestCommon { public string AndroidDeviceId; public string AndroidDevice; public string OS; }
    public class LinkAndroidDeviceIDResult : PlayFabResultCommon { }
    public class UnlinkAndroidDeviceIDRequest : PlayFabRequestCommon { }
    public class UnlinkAndroidDeviceIDResult : PlayFabResultCommon { }
    public class LinkFacebookAccountRequest : PlayFabRequestCommon { public string AccessToken; }
    public class LinkFacebookAccountResult : PlayFabResultCommon { }
    public class UnlinkFacebookAccountRequest : PlayFabRequestCommon { }
    public class UnlinkFacebookAccountResult : PlayFabResultCommon { }

    // Data and statistics
    public class GetTitleDataRequest : PlayFabRequestCommon { public List<string> Keys; }
    public class GetTitleDataResult : PlayFabResultCommon { public Dictionary<string, string> Data; }
    /// <summary>
    /// Keys starts as an empty list, where the SDK leaves it null; the server reads an empty list
    /// the same as null, as every key.
    /// </summary>
    public class GetUserDataRequest : PlayFabRequestCommon { public List<string> Keys = new List<string>(); public uint? IfChangedFromDataVersion; }
    public class GetUserDataResult : PlayFabResultCommon { public Dictionary<string, UserDataRecord> Data; public uint DataVersion; }
    /// <summary>
    /// Has no KeysToRemove, unlike the SDK's request; the server deletes a key when its value here
    /// is null instead.
    /// </summary>
    public class UpdateUserDataRequest : PlayFabRequestCommon { public Dictionary<string, string> Data; }
    public class UpdateUserDataResult : PlayFabResultCommon { public uint DataVersion; }
    public class GetPlayerStatisticsRequest : PlayFabRequestCommon { public List<string> StatisticNames; }
    public class GetPlayerStatisticsResult : PlayFabResultCommon { public List<StatisticValue> Statistics; }

    // Friends
    public class FriendInfo { public string FriendPlayFabId; public PlayerProfileModel Profile; }
    public class GetFriendsListRequest : PlayFabRequestCommon { public PlayerProfileViewConstraints ProfileConstraints; }
    public class GetFriendsListResult : PlayFabResultCommon { public List<FriendInfo> Friends; }
    public class AddFriendRequest : PlayFabRequestCommon { public string FriendPlayFabId; }
    public class AddFriendResult : PlayFabResultCommon { }
    public class RemoveFriendRequest : PlayFabRequestCommon { public string FriendPlayFabId; }
    public class RemoveFriendResult : PlayFabResultCommon { }

    // CloudScript
    public class ExecuteCloudScriptRequest : PlayFabRequestCommon { public string FunctionName; public object FunctionParameter; }
    public class ScriptExecutionError { public string Error; public string Message; public string StackTrace; }
    public class ExecuteCloudScriptResult : PlayFabResultCommon { public object FunctionResult; public ScriptExecutionError Error; }
}
