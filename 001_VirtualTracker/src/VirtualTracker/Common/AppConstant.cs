using System;

namespace VirtualTracker.Common
{
    /// <summary>
    /// The servers' addresses and the app's fixed values. The base address comes from the setting VIRTUALTRACKER_SERVER.
    /// The Web API and the sign-in server (OpenID Connect, under connect/) share it.
    /// </summary>
    public static class AppConstant
    {
        public const string DefaultServer = "http://127.0.0.1:5080/";

        public static string BaseAddress
        {
            get
            {
                var server = Environment.GetEnvironmentVariable("VIRTUALTRACKER_SERVER");
                if (string.IsNullOrWhiteSpace(server))
                {
                    server = DefaultServer;
                }
                return server.EndsWith("/") ? server : server + "/";
            }
        }

        public static string AuthorizeURI => BaseAddress + "connect/authorize";
        public static string TokenURI => BaseAddress + "connect/token";
        public static string EndSessionURI => BaseAddress + "connect/endsession";
        public static string HubURI => BaseAddress + "hubs/journey";

        public const string ClientId = "virtualtracker.mobile";
        public const string RedirectURI = "pvt://login";
        public const string PostLogoutRedirectURI = "pvt://logout";
        public const string Scope = "openid profile email offline_access";

        /// <summary>Minutes without activity after which the session ends.</summary>
        public const int SessionTimeoutMinutes = 30;

        /// <summary>Days before the due date from which an open task shows the due-date warning.</summary>
        public const int DueDateWarningDays = 2;
    }
}
