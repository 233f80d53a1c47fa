// Stand-in for the onboarding servers' host: one ASP.NET Core app on 127.0.0.1 serving the Web API (WebApi.cs),
// the sign-in server (SignIn.cs) and the SignalR hub (JourneyHub.cs), with data from seed.json kept in memory (DataStore.cs).
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace VirtualTracker.Server
{
    public static class ServerHost
    {
        public const string DefaultUrl = "http://127.0.0.1:5080/";
        public const string HubPath = "/hubs/journey";

        public static bool LogRequests { get; set; }

        public static string UrlFromSetting()
        {
            var url = Environment.GetEnvironmentVariable("VIRTUALTRACKER_SERVER");
            return string.IsNullOrWhiteSpace(url) ? DefaultUrl : url;
        }

        public static WebApplication Start(string url)
        {
            return Start(url, null);
        }

        public static WebApplication Start(string url, string seedFile)
        {
            var baseUri = new Uri(url.EndsWith("/") ? url : url + "/");
            var contentRoot = Path.GetDirectoryName(typeof(ServerHost).Assembly.Location);
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = contentRoot, Args = Array.Empty<string>() });
            builder.WebHost.UseUrls(baseUri.GetLeftPart(UriPartial.Authority));
            builder.Logging.ClearProviders();
            builder.Logging.AddSimpleConsole(o => o.SingleLine = true);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);

            var store = new DataStore(seedFile ?? Path.Combine(contentRoot, "seed.json"), baseUri.ToString());
            builder.Services.AddSingleton(store);
            builder.Services.AddSingleton(new TokenService(store, baseUri.ToString().TrimEnd('/')));
            builder.Services.AddSignalR();

            var app = builder.Build();
            if (baseUri.AbsolutePath != "/")
            {
                app.UsePathBase(baseUri.AbsolutePath.TrimEnd('/'));
            }
            app.Use(async (context, next) =>
            {
                await next();
                if (LogRequests)
                {
                    Console.WriteLine($"server: {context.Request.Method} {context.Request.Path}{context.Request.QueryString} -> {context.Response.StatusCode}");
                }
            });
            SignIn.Map(app);
            WebApi.Map(app);
            app.MapHub<JourneyHub>(HubPath);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }
    }
}
