using System.Collections.Generic;
using VirtualTracker.Enums;

namespace VirtualTracker.Models
{
    /// <summary>
    /// A telemetry event: what (event name), which action, and its properties.
    /// </summary>
    public class EventLog
    {
        public EventLog(TelemetryEventName eventName, TelemetryAction action, Dictionary<string, string> properties)
        {
            EventName = eventName;
            Action = action;
            Properties = properties ?? new Dictionary<string, string>();
        }

        public TelemetryEventName EventName { get; }
        public TelemetryAction Action { get; }
        public Dictionary<string, string> Properties { get; }
    }
}
