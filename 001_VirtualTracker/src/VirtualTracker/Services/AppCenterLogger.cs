using System;
using Microsoft.AppCenter.Crashes;

namespace VirtualTracker.Services
{
    /// <summary>
    /// Reports an error to App Center.
    /// </summary>
    public static class AppCenterLogger
    {
        public static void TrackError(Exception exception)
        {
            Crashes.TrackError(exception);
        }
    }
}
