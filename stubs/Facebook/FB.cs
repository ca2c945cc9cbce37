// Stand-in for the Facebook SDK for Unity (Facebook.Unity): initializes, and every sign-in answers cancelled.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; private set; }
        public string TokenString { get; private set; }
    }

    public static class FB
    {
        private sealed class LoginResult : ILoginResult
        {
            public string Error => "Login cancelled";
            public bool Cancelled => true;
            public AccessToken AccessToken => null;
        }

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        /// <summary>
        /// Answers at once with a cancelled result and no token, showing nothing, whereas the SDK
        /// opens a login dialog. Nothing here sets CurrentAccessToken, so IsLoggedIn stays false.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) =>
            callback?.Invoke(new LoginResult());
    }
}
