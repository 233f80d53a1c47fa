using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace VirtualTracker.Common
{
    /// <summary>
    /// The one HttpClient the app talks to its server with, based at AppConstant.BaseAddress.
    /// </summary>
    public class HttpConnection
    {
        private readonly object _sync = new object();
        private HttpClient _client;

        public static HttpConnection Instance { get; } = new HttpConnection();

        /// <summary>
        /// The client for the current base address (made anew when the setting changed).
        /// </summary>
        public HttpClient Client
        {
            get
            {
                lock (_sync)
                {
                    var baseAddress = new Uri(AppConstant.BaseAddress);
                    if (_client == null || _client.BaseAddress != baseAddress)
                    {
                        _client?.Dispose();
                        _client = new HttpClient { BaseAddress = baseAddress, Timeout = TimeSpan.FromSeconds(30) };
                        _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    }
                    return _client;
                }
            }
        }

        public Task InitAsync()
        {
            _ = Client;
            return Task.CompletedTask;
        }
    }
}
