/*
 * Static helpers that send custom events to Unity Analytics, with or without attached data.
 */
using System.Collections.Generic;
using UnityEngine.Analytics;

public class EvoAnalytics
{
    public EvoAnalytics()
    {
    }

    public static void LogCustomEvent(string eventName)
    {
        // The cast makes null pick the dictionary overload of CustomEvent.
        Analytics.CustomEvent(eventName, (IDictionary<string, object>)null);
    }

    public static void LogCustomEvent(string eventName, Dictionary<string, object> data)
    {
        Analytics.CustomEvent(eventName, data);
    }
}
