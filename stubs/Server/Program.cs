// Stand-in for the onboarding servers' process: starts ServerHost at VIRTUALTRACKER_SERVER (default http://127.0.0.1:5080/) and waits.
using System;
using Microsoft.Extensions.Hosting;

namespace VirtualTracker.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var url = args.Length > 0 ? args[0] : ServerHost.UrlFromSetting();
            ServerHost.LogRequests = true;
            var app = ServerHost.Start(url);
            Console.WriteLine($"server: listening on {url}");
            app.WaitForShutdown();
        }
    }
}
