using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using VirtualTracker.Models;

namespace VirtualTracker.Helpers
{
    /// <summary>
    /// Sends telemetry events to App Center Analytics: the event's name, with its action and properties.
    /// </summary>
    public static class AnalyticsLogger
    {
        public static void TrackEvent(EventLog eventLog)
        {
            var properties = new Dictionary<string, string>(eventLog.Properties)
            {
                ["Action"] = eventLog.Action.ToString()
            };
            Analytics.TrackEvent(eventLog.EventName.ToString(), properties);
        }
    }
}
