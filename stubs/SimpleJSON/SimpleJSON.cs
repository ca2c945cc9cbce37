// Stand-in for SimpleJSON: parses and reads JSON by handing on to Newtonsoft.Json.
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    /// <summary>
    /// A single class over a JToken; SimpleJSON's JSONNode is abstract with subclasses.
    /// </summary>
    public class JSONNode
    {
        private readonly JToken _token;

        internal JSONNode(JToken token) => _token = token;

        public JSONNode this[string key] => new JSONNode((_token as JObject)?[key]);
        public JSONNode this[int index] => new JSONNode(_token is JArray a && index >= 0 && index < a.Count ? a[index] : null);
        public string Value => _token == null ? string.Empty : _token.Type == JTokenType.String ? (string)_token : _token.ToString(Newtonsoft.Json.Formatting.None);
        public override string ToString() => _token?.ToString(Newtonsoft.Json.Formatting.None) ?? string.Empty;
    }

    public static class JSON
    {
        public static JSONNode Parse(string aJSON) => new JSONNode(JToken.Parse(aJSON));
    }
}
