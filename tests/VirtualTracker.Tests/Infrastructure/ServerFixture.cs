// stubs/Server started in-process on a free 127.0.0.1 port; the app's setting VIRTUALTRACKER_SERVER points at it.
using System;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using VirtualTracker.Server;

namespace VirtualTracker.Tests.Infrastructure
{
    public sealed class ServerFixture : IDisposable
    {
        public ServerFixture()
        {
            // Gets a port the OS reports as free, so fixtures never share an address. The trailing
            // slash lets tests append paths directly, as server.Url + "files/offer-letter.pdf".
            Url = "http://127.0.0.1:" + FreePort() + "/";
            // Set before the server starts, so any code that reads the variable during startup
            // already sees this address.
            Environment.SetEnvironmentVariable("VIRTUALTRACKER_SERVER", Url);
            Server = ServerHost.Start(Url);
            // The store comes from the running server's own services, so tests read and change the
            // same data its HTTP handlers use.
            Store = (DataStore)Server.Services.GetService(typeof(DataStore));
        }

        public string Url { get; }
        public WebApplication Server { get; }
        public DataStore Store { get; }

        public static int FreePort()
        {
            // Port 0 lets the OS choose a port. Stopping the listener releases it so the server
            // can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Blocks until the host has stopped, so the port is released before the next fixture
            // starts.
            Server.StopAsync().GetAwaiter().GetResult();
        }
    }
}
