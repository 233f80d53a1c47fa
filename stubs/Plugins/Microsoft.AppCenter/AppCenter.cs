// Stand-in for Microsoft.AppCenter (AppCenter, Analytics, Crashes): start, events and errors go to the phone's log (stderr).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// appSecret is ignored and nothing is sent anywhere. The real Start sets up the listed
        /// services with the secret, while here only their type names are logged.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            Log("start " + string.Join(", ", services.Select(s => s.Name)));
        }

        internal static void Log(string text)
        {
            Console.Error.WriteLine("[AppCenter] " + text);
        }

        internal static string Format(IDictionary<string, string> properties)
        {
            if (properties == null || properties.Count == 0)
                return string.Empty;
            return " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            AppCenter.Log("event " + name + AppCenter.Format(properties));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            AppCenter.Log("error " + exception?.GetType().Name + ": " + exception?.Message + AppCenter.Format(properties));
        }
    }
}
