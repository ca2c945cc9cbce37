// Stand-in for Photon's ExitGames.Client.Photon base types (Hashtable, ConnectionProtocol, DebugLevel).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// Unlike Photon's own Hashtable, this one carries a JSON converter that writes it as an array
    /// of [key, value] pairs, each item tagged with its type's full name, so an int 7 reads back as
    /// an int rather than as a long.
    /// </summary>
    [JsonConverter(typeof(HashtableConverter))]
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get => key != null && TryGetValue(key, out object value) ? value : null;
            set => base[key] = value;
        }
    }

    public enum ConnectionProtocol : byte { Udp = 0, Tcp = 1, WebSocket = 4, WebSocketSecure = 5 }

    public enum DebugLevel : byte { OFF = 0, ERROR = 1, WARNING = 2, INFO = 3, ALL = 5 }

    // A Hashtable in the shared server folder keeps its keys' and values' types (an int stays an int), as Photon's wire does.
    internal class HashtableConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(Hashtable);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var entries = new JArray();
            foreach (KeyValuePair<object, object> p in (Hashtable)value) entries.Add(new JArray(Encode(p.Key), Encode(p.Value)));
            entries.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            Hashtable table = existingValue as Hashtable ?? new Hashtable();
            table.Clear();
            foreach (JArray entry in JArray.Load(reader)) table[Decode(entry[0])] = Decode(entry[1]);
            return table;
        }

        private static JToken Encode(object value) => value == null ? JValue.CreateNull()
            : value is Hashtable table ? new JObject { ["h"] = JArray.FromObject(table, JsonSerializer.CreateDefault()) }
            : new JObject { ["t"] = value.GetType().FullName, ["v"] = JToken.FromObject(value) };

        private static object Decode(JToken token)
        {
            if (token.Type == JTokenType.Null) return null;
            if (token["h"] != null) return token["h"].ToObject<Hashtable>();
            return token["v"].ToObject(Type.GetType((string)token["t"]));
        }
    }
}
