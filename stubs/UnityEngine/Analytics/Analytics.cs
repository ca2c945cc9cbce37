// Stand-in for UnityEngine.Analytics: custom events are recorded in memory, nothing is sent.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    public static class Analytics
    {
        /// <summary>
        /// Not in Unity's Analytics: each accepted event lands here with a copy of its data.
        /// </summary>
        public static readonly List<KeyValuePair<string, Dictionary<string, object>>> RecordedEvents =
            new List<KeyValuePair<string, Dictionary<string, object>>>();

        public static bool enabled { get; set; } = true;

        public static AnalyticsResult CustomEvent(string customEventName) => CustomEvent(customEventName, (IDictionary<string, object>)null);
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (!enabled) return AnalyticsResult.AnalyticsDisabled;
            if (string.IsNullOrEmpty(customEventName)) return AnalyticsResult.InvalidData;
            var copy = eventData == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventData);
            RecordedEvents.Add(new KeyValuePair<string, Dictionary<string, object>>(customEventName, copy));
            return AnalyticsResult.Ok;
        }
    }
}
