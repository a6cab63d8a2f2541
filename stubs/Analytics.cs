// Stand-in for Unity Analytics and the Unity Analytics Heatmap plug-in: each event is printed in one
// line and kept in a read-only log.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        static readonly List<(string name, IDictionary<string, object> data)> sent = new List<(string, IDictionary<string, object>)>();
        public static IReadOnlyList<(string name, IDictionary<string, object> data)> Sent => sent.AsReadOnly();

        /// <summary>
        /// Returns nothing and sends nothing, unlike Unity's Analytics.CustomEvent, which returns
        /// an AnalyticsResult and queues the event for the service; here it is copied, logged and
        /// kept in Sent.
        /// </summary>
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            var data = eventData == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventData);
            sent.Add((customEventName, data));
            Debug.Log("Analytics.CustomEvent " + customEventName + " " + Format(data));
        }

        internal static string Format(IDictionary<string, object> data) =>
            "{" + string.Join(", ", data.Select(p => p.Key + "=" + System.Convert.ToString(p.Value, CultureInfo.InvariantCulture))) + "}";
    }
}

namespace UnityAnalyticsHeatmap
{
    public static class HeatmapEvent
    {
        static readonly List<(string name, Vector3 position, Dictionary<string, object> data)> sent = new List<(string, Vector3, Dictionary<string, object>)>();
        public static IReadOnlyList<(string name, Vector3 position, Dictionary<string, object> data)> Sent => sent.AsReadOnly();

        public static void Send(string eventName, Vector3 v, Dictionary<string, object> options)
        {
            var data = options == null ? new Dictionary<string, object>() : new Dictionary<string, object>(options);
            sent.Add((eventName, v, data));
            Debug.Log(string.Format(CultureInfo.InvariantCulture, "HeatmapEvent.Send {0} ({1}, {2}, {3}) {4}", eventName, v.x, v.y, v.z, UnityEngine.Analytics.Analytics.Format(data)));
        }
    }
}
