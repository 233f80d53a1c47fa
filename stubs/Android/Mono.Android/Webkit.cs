// Stand-in for Mono.Android's Android.Webkit: the cookie store, web storage and a WebView that keeps its settings and the URL it
// was told to load (it fetches nothing: the phone shows the URL), calling its WebViewClient as a page load would.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Webkit
{
    public class CookieManager
    {
        private class Cookie
        {
            public string Host;
            public string Name;
            public string Value;
            public bool Session;
        }

        private readonly List<Cookie> cookies = new List<Cookie>();

        public static CookieManager Instance { get; } = new CookieManager();

        /// <summary>
        /// Keys cookies by host and name only, ignores Domain and Path attributes, and stores a
        /// cookie even when its expires date has passed, whereas Android's CookieManager scopes
        /// cookies by domain and path and drops expired ones.
        /// </summary>
        public void SetCookie(string url, string value)
        {
            var host = new Uri(url).Host;
            var parts = value.Split(';').Select(p => p.Trim()).ToArray();
            var pair = parts[0].Split(new[] { '=' }, 2);
            var session = !parts.Skip(1).Any(p => p.StartsWith("expires=", StringComparison.OrdinalIgnoreCase) || p.StartsWith("max-age=", StringComparison.OrdinalIgnoreCase));
            lock (cookies)
            {
                cookies.RemoveAll(c => c.Host == host && c.Name == pair[0]);
                cookies.Add(new Cookie { Host = host, Name = pair[0], Value = pair.Length > 1 ? pair[1] : "", Session = session });
            }
        }

        public bool HasCookies()
        {
            lock (cookies)
            {
                return cookies.Count > 0;
            }
        }

        public void RemoveAllCookie()
        {
            lock (cookies)
            {
                cookies.Clear();
            }
        }

        public void RemoveSessionCookie()
        {
            lock (cookies)
            {
                cookies.RemoveAll(c => c.Session);
            }
        }

        // Cookies live in memory only: nothing to write.
        public void Flush()
        {
        }
    }

    // The web pages' local storage, by origin (SetItem and Count are plumbing: no page script runs here).
    public class WebStorage
    {
        private readonly Dictionary<string, Dictionary<string, string>> origins = new Dictionary<string, Dictionary<string, string>>();

        public static WebStorage Instance { get; } = new WebStorage();

        public void SetItem(string origin, string key, string value)
        {
            lock (origins)
            {
                if (!origins.TryGetValue(origin, out var items))
                {
                    origins[origin] = items = new Dictionary<string, string>();
                }
                items[key] = value;
            }
        }

        public int Count
        {
            get
            {
                lock (origins)
                {
                    return origins.Values.Sum(o => o.Count);
                }
            }
        }

        public void DeleteAllData()
        {
            lock (origins)
            {
                origins.Clear();
            }
        }
    }

    public class WebSettings
    {
        public enum PluginState
        {
            On,
            OnDemand,
            Off
        }

        public bool AppCacheEnabled { get; private set; }
        public string AppCachePath { get; private set; }
        public PluginState Plugins { get; private set; } = PluginState.Off;
        public bool JavaScriptEnabled { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; } = true;

        public void SetAppCacheEnabled(bool enabled) => AppCacheEnabled = enabled;

        public void SetAppCachePath(string path) => AppCachePath = path;

        public void SetPluginState(PluginState state) => Plugins = state;
    }

    public class WebViewClient
    {
        [Obsolete("deprecated")]
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;

        public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon)
        {
        }

        public virtual void OnPageCommitVisible(WebView view, string url)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }

    public class WebView : Android.Views.View
    {
        private int depth;

        public WebView(Android.Content.Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public WebViewClient WebViewClient { get; private set; }

        public string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client) => WebViewClient = client;

        // A page load: started, its first frame shown, finished. A client reloading from inside is not followed more than once.
        public void LoadUrl(string url)
        {
            Url = url;
            if (WebViewClient == null || depth > 0)
            {
                return;
            }
            depth++;
            try
            {
                // The client's callbacks run synchronously inside LoadUrl here, while Android's
                // WebView calls them later on the UI thread as the page actually loads.
                WebViewClient.OnPageStarted(this, url, null);
                WebViewClient.OnPageCommitVisible(this, url);
                WebViewClient.OnPageFinished(this, url);
            }
            finally
            {
                depth--;
            }
        }

        public override string Describe() => "url=" + Url + "; javascript=" + Settings.JavaScriptEnabled.ToString().ToLowerInvariant()
            + "; appcache=" + Settings.AppCacheEnabled.ToString().ToLowerInvariant() + "; plugins=" + Settings.Plugins.ToString().ToLowerInvariant()
            + (Settings.BuiltInZoomControls ? "; zoom=" + (Settings.DisplayZoomControls ? "shown" : "hidden") : "");
    }
}
