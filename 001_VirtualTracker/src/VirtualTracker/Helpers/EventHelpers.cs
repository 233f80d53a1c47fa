using System;
using System.Collections.Generic;
using VirtualTracker.Enums;
using VirtualTracker.Models;

namespace VirtualTracker.Helpers
{
    /// <summary>
    /// App-wide events: telemetry, and the menu navigation the home shell listens to.
    /// </summary>
    public static class EventHelpers
    {
        /// <summary>Raised when a page asks the home shell to show its start tab (HomePage.NavigatedByMenu).</summary>
        public static event Action OnNavigationByMenu;

        public static void NavigationByMenu()
        {
            OnNavigationByMenu?.Invoke();
        }

        public static void TrackEvent(TelemetryEventName eventName, TelemetryAction action, Dictionary<string, string> properties)
        {
            AnalyticsLogger.TrackEvent(new EventLog(eventName, action, properties));
        }
    }
}
