using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;

namespace VirtualTracker.Services
{
    /// <summary>
    /// Reports an error to App Center with where it happened.
    /// </summary>
    public static class AppCenterService
    {
        public static void TrackError(Exception exception, string location)
        {
            Crashes.TrackError(exception, new Dictionary<string, string> { { "Location", location } });
        }
    }
}
