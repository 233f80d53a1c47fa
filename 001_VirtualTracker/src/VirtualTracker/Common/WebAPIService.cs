/*
 * Wraps every Web API call in SendAsync, which checks connectivity, attaches the stored bearer
 * token, sends through the shared HttpConnection client and maps failures to null. The public Get,
 * Put and Post methods add query strings and JSON conversion on top. Session timeout rests on one
 * stored value, LastActiveDateTime: CheckTimeoutAsync tests it before refreshing it. When it is
 * stale, ClearSession wipes storage, cookies and the cached candidate, then ends the sign-in
 * server's session in the background.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using VirtualTracker.Common.Interface;
using VirtualTracker.Helpers;
using VirtualTracker.Models;
using VirtualTracker.ViewModels;
using VirtualTracker.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace VirtualTracker.Common
{
    /// <summary>
    /// Calls the onboarding Web API with the signed-in token, and keeps the session alive or ends it.
    /// Failed calls give the default value (null, "" or false); without a connection no call is made.
    /// </summary>
    public class WebAPIService
    {
        public static WebAPIService Instance { get; } = new WebAPIService();

        public bool IsConnectionAvailable()
        {
            // Only full Internet access counts; any other NetworkAccess value makes SendAsync skip
            // the call and return null.
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }

        /// <summary>
        /// GET path (with an optional query string) and return the body, or "" when the call failed.
        /// </summary>
        public async Task<string> GetAsyncResult(string path, string query = "")
        {
            return await SendAsync(HttpMethod.Get, WithQuery(path, query), null) ?? string.Empty;
        }

        public async Task<T> GetAsync<T>(string path, string query = "")
        {
            // Deserialize turns the empty string from a failed call into default(T); non-empty
            // text goes to Json.NET as it is.
            return Deserialize<T>(await GetAsyncResult(path, query));
        }

        public async Task<TResult> PutAsync<TResult, TContent>(string path, TContent content)
        {
            // The content is always serialized, so a null content object is sent as the JSON text
            // null.
            return Deserialize<TResult>(await SendAsync(HttpMethod.Put, path, JsonConvert.SerializeObject(content)));
        }

        public async Task<TResult> PostAsync<TResult, TContent>(string path, TContent content)
        {
            return Deserialize<TResult>(await SendAsync(HttpMethod.Post, path, JsonConvert.SerializeObject(content)));
        }

        /// <summary>
        /// On the user's activity: ends an expired session, else marks now as the last activity.
        /// </summary>
        public async Task CheckTimeoutAsync()
        {
            // Expiry is checked before the new time is stored; storing first would reset the
            // clock, and no session would ever time out.
            if (!await CheckIfLogoutNeedAsync())
            {
                // Written with the current culture because IsSessionExpired parses it with the
                // same culture.
                await LocalStorageHelper.StoreValue(LocalStorageKeys.LastActiveDateTime, DateTime.Now.ToString(CultureInfo.CurrentCulture));
            }
        }

        /// <summary>
        /// Whether the session expired; if so the sign-in server's session is ended, storage and cookies are cleared and Login is shown.
        /// </summary>
        public bool CheckIfLogoutNeed()
        {
            if (!IsSessionExpired(DateTime.Now))
            {
                return false;
            }
            ClearSession();
            // Posted to the main thread without waiting, so the page may switch after true is
            // returned; the async variant below awaits the switch.
            Device.BeginInvokeOnMainThread(() => Application.Current.MainPage = new Login());
            return true;
        }

        public async Task<bool> CheckIfLogoutNeedAsync()
        {
            if (!IsSessionExpired(DateTime.Now))
            {
                return false;
            }
            ClearSession();
            await Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage = new Login());
            return true;
        }

        /// <summary>
        /// A session is expired when its last activity is more than AppConstant.SessionTimeoutMinutes ago.
        /// No stored activity means no session to end.
        /// </summary>
        public bool IsSessionExpired(DateTime now)
        {
            var lastActive = LocalStorageHelper.GetValue(LocalStorageKeys.LastActiveDateTime);
            // Missing or unparsable text counts as not expired; once ClearSession has emptied
            // storage, this keeps later checks from signing out again until activity is stored.
            if (string.IsNullOrWhiteSpace(lastActive) || !DateTime.TryParse(lastActive, CultureInfo.CurrentCulture, DateTimeStyles.None, out var lastActiveDateTime))
            {
                return false;
            }
            // Strictly greater: with SessionTimeoutMinutes at 30 and last activity at 10:00, a
            // check at 10:30 is still active and one at 10:31 is expired.
            return now - lastActiveDateTime > TimeSpan.FromMinutes(AppConstant.SessionTimeoutMinutes);
        }

        private void ClearSession()
        {
            // Built before storage is cleared, so CreateLogoutRequest still runs against the
            // stored values.
            var logoutUrl = new BaseViewModel().CreateLogoutRequest();
            LocalStorageHelper.ClearAll();
            DependencyService.Get<IClearCookies>()?.ClearAllCookies();
            AppUtilities.Candidate = new Candidate();
            AppUtilities.SelectedStageIndex = -1;
            if (!string.IsNullOrEmpty(logoutUrl) && IsConnectionAvailable())
            {
                // Not awaited: the local sign-out finishes at once, and EndServerSessionAsync
                // reports its own failures to Crashes.
                _ = EndServerSessionAsync(logoutUrl);
            }
        }

        private static async Task EndServerSessionAsync(string logoutUrl)
        {
            try
            {
                await WebAuthenticator.AuthenticateAsync(new Uri(logoutUrl), new Uri(AppConstant.PostLogoutRedirectURI));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string> { { "WebAPIService.EndServerSession", "End session failed" } });
            }
        }

        private async Task<string> SendAsync(HttpMethod method, string path, string json)
        {
            if (!IsConnectionAvailable())
            {
                return null;
            }
            try
            {
                // The leading slash is trimmed so the path resolves under the client's base
                // address: with a base ending in api/, "/tasks" would drop the api/ segment while
                // "tasks" keeps it.
                using (var request = new HttpRequestMessage(method, path.TrimStart('/')))
                {
                    var token = LocalStorageHelper.GetValue(LocalStorageKeys.AccessToken);
                    // Without a stored token, the request goes out with no Authorization header.
                    if (!string.IsNullOrEmpty(token))
                    {
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    }
                    if (json != null)
                    {
                        request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                    }
                    using (var response = await HttpConnection.Instance.Client.SendAsync(request).ConfigureAwait(false))
                    {
                        var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        // A failed status gives null, the same as having no connection; the body
                        // is read but dropped, and the status code is reported to Crashes.
                        if (response.IsSuccessStatusCode)
                        {
                            return body;
                        }
                        Crashes.TrackError(new HttpRequestException($"{method} {path}: {(int)response.StatusCode} {response.ReasonPhrase}"),
                            new Dictionary<string, string> { { "Path", path }, { "StatusCode", ((int)response.StatusCode).ToString() } });
                        return null;
                    }
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                // Network errors and timeouts become null; the client's 30-second Timeout surfaces
                // as TaskCanceledException. Other exceptions pass to the caller.
                Crashes.TrackError(ex, new Dictionary<string, string> { { "Path", path } });
                return null;
            }
        }

        private static string WithQuery(string path, string query)
        {
            if (string.IsNullOrWhiteSpace(query))
            {
                return path;
            }
            // Joins with & when the path already has a query: "tasks?x=1" plus "?id=5" gives
            // "tasks?x=1&id=5", while "tasks" plus "id=5" gives "tasks?id=5".
            return path + (path.Contains("?") ? "&" : "?") + query.TrimStart('?', '&');
        }

        private static T Deserialize<T>(string json)
        {
            return string.IsNullOrWhiteSpace(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }
    }
}
