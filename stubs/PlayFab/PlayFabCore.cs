// Stand-in for the PlayFab SDK's core types: PlayFabSettings, PlayFabError and its codes, the shared model bases,
// and PlayFab.Json (JsonObject, JsonArray, PlayFabSimpleJson) on top of Newtonsoft.Json.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlayFab
{
    public static class PlayFabSettings
    {
        public static string TitleId;
    }

    /// <summary>
    /// The last five members have no explicit value, so C# numbers them 1143 to 1147 after
    /// InvalidEmailOrPassword; the SDK gives these codes their own fixed numbers, so compare by
    /// name, not by number.
    /// </summary>
    public enum PlayFabErrorCode
    {
        Success = 0,
        Unknown = 1,
        ConnectionError = 2,
        JsonParseError = 3,
        InvalidParams = 1000,
        AccountNotFound = 1001,
        InvalidEmailAddress = 1005,
        EmailAddressNotAvailable = 1006,
        InvalidUsername = 1007,
        InvalidPassword = 1008,
        UsernameNotAvailable = 1009,
        AccountAlreadyLinked = 1011,
        LinkedAccountAlreadyClaimed = 1012,
        AccountNotLinked = 1014,
        NameNotAvailable = 1058,
        ServiceUnavailable = 1123,
        InvalidEmailOrPassword = 1142,
        UsersAlreadyFriends,
        InvalidPlayerName,
        ProfaneDisplayName,
        NotAuthenticated,
        ServiceUnavailableDueToServerUpdate
    }

    public class PlayFabError
    {
        public string ApiEndpoint;
        public PlayFabErrorCode Error;
        public string ErrorMessage;

        /// <summary>
        /// Joins only endpoint and message; the SDK's report also appends the per-field
        /// ErrorDetails, which this class lacks.
        /// </summary>
        public string GenerateErrorReport() => ApiEndpoint + ": " + ErrorMessage;
    }
}

namespace PlayFab.SharedModels
{
    public class PlayFabRequestCommon
    {
    }

    public class PlayFabResultCommon
    {
        public PlayFabRequestCommon Request;
    }
}

namespace PlayFab.DataModels
{
    // The game imports this namespace but calls nothing in it; the entity key is its smallest type.
    public class EntityKey
    {
        public string Id;
        public string Type;
    }
}

namespace PlayFab.Json
{
    public class JsonObject : Dictionary<string, object>
    {
        public override string ToString() => JsonConvert.SerializeObject(this);
    }

    public class JsonArray : List<object>
    {
        public override string ToString() => JsonConvert.SerializeObject(this);
    }

    public static class PlayFabSimpleJson
    {
        public static object DeserializeObject(string json)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return FromToken(JToken.ReadFrom(reader));
            }
        }

        internal static object FromObject(object value) => value == null ? null : FromToken(JToken.FromObject(value));

        private static object FromToken(JToken token)
        {
            switch (token)
            {
                case JObject o:
                    JsonObject obj = new JsonObject();
                    foreach (JProperty p in o.Properties()) obj[p.Name] = FromToken(p.Value);
                    return obj;
                case JArray a:
                    JsonArray array = new JsonArray();
                    array.AddRange(a.Select(FromToken));
                    return array;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
