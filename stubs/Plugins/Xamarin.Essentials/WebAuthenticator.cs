// Stand-in for Xamarin.Essentials (WebAuthenticator): follows the sign-in server's redirects over HTTP (only the Server / loopback) to the callback URL.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class WebAuthenticatorResult
    {
        public WebAuthenticatorResult(IDictionary<string, string> properties)
        {
            Properties = new Dictionary<string, string>(properties);
        }

        public Dictionary<string, string> Properties { get; }

        public string AccessToken => Get("access_token");

        public string RefreshToken => Get("refresh_token");

        public string IdToken => Get("id_token");

        public string Get(string key) => Properties.TryGetValue(key, out var value) ? value : null;
    }

    public static class WebAuthenticator
    {
        static readonly object gate = new object();
        static TaskCompletionSource<WebAuthenticatorResult> pending;
        static Uri pendingCallback;

        /// <summary>
        /// CallbackLauncher and OnCallback have no counterpart in Xamarin.Essentials. There the
        /// platform hands the callback URL to the app after the user signs in through a real
        /// browser.
        /// </summary>
        public static Func<Uri, bool> CallbackLauncher { get; set; }

        public static Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
        {
            if (url == null)
                throw new ArgumentNullException(nameof(url));
            if (callbackUrl == null)
                throw new ArgumentNullException(nameof(callbackUrl));
            var source = new TaskCompletionSource<WebAuthenticatorResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (gate)
            {
                pending = source;
                pendingCallback = callbackUrl;
            }
            Console.Out.WriteLine(">> browser: " + url.AbsoluteUri);
            // An address that IsReachable rejects is only printed and never followed. The task
            // then stays pending until OnCallback gets a URL with the callback's scheme. The real
            // call would instead open that address in a browser and wait for the user.
            if (IsReachable(url))
                _ = FollowAsync(url, callbackUrl, source);
            return source.Task;
        }

        public static bool OnCallback(Uri uri)
        {
            TaskCompletionSource<WebAuthenticatorResult> source;
            lock (gate)
            {
                if (pending == null || uri == null || !string.Equals(uri.Scheme, pendingCallback.Scheme, StringComparison.OrdinalIgnoreCase))
                    return false;
                source = pending;
                pending = null;
                pendingCallback = null;
            }
            var properties = new Dictionary<string, string>();
            AddParameters(properties, uri.Query);
            AddParameters(properties, uri.Fragment);
            return source.TrySetResult(new WebAuthenticatorResult(properties));
        }

        static async Task FollowAsync(Uri url, Uri callbackUrl, TaskCompletionSource<WebAuthenticatorResult> source)
        {
            try
            {
                var handler = new HttpClientHandler { AllowAutoRedirect = false, UseCookies = true, CookieContainer = new CookieContainer() };
                using (var client = new HttpClient(handler))
                {
                    var current = url;
                    for (var hop = 0; hop < 20; hop++)
                    {
                        using (var response = await client.GetAsync(current).ConfigureAwait(false))
                        {
                            var status = (int)response.StatusCode;
                            if (status < 300 || status >= 400 || response.Headers.Location == null)
                            {
                                if (current != url)
                                    Console.Out.WriteLine(">> browser: " + current.AbsoluteUri);
                                return;
                            }
                            var next = response.Headers.Location.IsAbsoluteUri ? response.Headers.Location : new Uri(current, response.Headers.Location);
                            if (string.Equals(next.Scheme, callbackUrl.Scheme, StringComparison.OrdinalIgnoreCase))
                            {
                                var launcher = CallbackLauncher;
                                if (launcher == null || !launcher(next))
                                    OnCallback(next);
                                return;
                            }
                            if (!IsReachable(next))
                            {
                                Console.Out.WriteLine(">> browser: " + next.AbsoluteUri);
                                return;
                            }
                            current = next;
                        }
                    }
                    throw new HttpRequestException("Too many redirects from " + url.AbsoluteUri);
                }
            }
            catch (Exception ex)
            {
                lock (gate)
                {
                    if (pending == source)
                        pending = null;
                }
                source.TrySetException(ex);
            }
        }

        static bool IsReachable(Uri url)
        {
            if (url.Scheme != Uri.UriSchemeHttp && url.Scheme != Uri.UriSchemeHttps)
                return false;
            if (url.IsLoopback)
                return true;
            var server = Environment.GetEnvironmentVariable("VIRTUALTRACKER_SERVER");
            return !string.IsNullOrEmpty(server) && Uri.TryCreate(server, UriKind.Absolute, out var serverUri)
                && string.Equals(serverUri.Host, url.Host, StringComparison.OrdinalIgnoreCase);
        }

        static void AddParameters(Dictionary<string, string> properties, string part)
        {
            if (string.IsNullOrEmpty(part))
                return;
            foreach (var pair in part.TrimStart('?', '#').Split('&'))
            {
                if (pair.Length == 0)
                    continue;
                var index = pair.IndexOf('=');
                var key = WebUtility.UrlDecode(index < 0 ? pair : pair.Substring(0, index));
                properties[key] = index < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(index + 1));
            }
        }
    }
}
