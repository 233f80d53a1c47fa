using System;
using Microsoft.AppCenter.Crashes;

namespace VirtualTracker.Dependencies
{
    public class Logger
    {
        public static Logger Instance { get; } = new Logger();

        public void LogWarning(string message)
        {
            Console.Error.WriteLine("warning: " + message);
        }

        public void LogError(Exception exception)
        {
            Crashes.TrackError(exception);
        }
    }
}
