/*
 * Android renderer for CustomWebView. It configures the native WebView when an element attaches
 * and loads the element's Uri. When Type is ".pdf", the Uri is escaped into the query string of
 * the Google Drive embedded viewer; anything else loads directly. MyWebviewClient keeps navigation
 * inside the WebView and reloads a page once if it finished without ever becoming visible.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Google.Android.Material.BottomNavigation;
using Plugin.CurrentActivity;
using VirtualTracker.Controls;
using VirtualTracker.Droid.Renderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomWebView), typeof(CustomWebViewRenderer))]
namespace VirtualTracker.Droid.Renderer
{
    public class CustomWebViewRenderer : WebViewRenderer
    {
        public CustomWebViewRenderer(Context context) : base(context)
        {
           
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                CustomWebView customWebView = (CustomWebView)Element;
                var webSettings = Control.Settings;
                webSettings.SetAppCacheEnabled(true);
                // The app cache lives under the app's cache directory, which
                // ClearCookies.clearApplicationData deletes along with the rest of the data root.
                webSettings.SetAppCachePath(Context.CacheDir.AbsolutePath);
                webSettings.JavaScriptEnabled = true;
                webSettings.SetPluginState(WebSettings.PluginState.On);
                Control.SetWebViewClient(new MyWebviewClient());
                Control.Settings.AllowUniversalAccessFromFileURLs = false;
                Control.Settings.AllowFileAccessFromFileURLs = false;
                // Type is compared exactly, so ".PDF" or "pdf" takes the direct-load path.
                if (customWebView.Type == ".pdf")
                {
                    // EscapeDataString encodes the target address so its own "?" and "&" stay
                    // inside the url parameter instead of splitting the viewer's query.
                    Control.LoadUrl("https://drive.google.com/viewerng/viewer?embedded=true&url=" + Uri.EscapeDataString(customWebView.Uri));
                }
                else
                {
                    Control.LoadUrl(customWebView.Uri);
                }
            }
        }

        internal class MyWebviewClient : WebViewClient
        {
            /// <summary>
            /// Both flags live for the client instance; reloaded caps the retry at one per client.
            /// </summary>
            private bool pageCommitted;
            private bool reloaded;
            
            [Obsolete]
            public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
            {
                // Returning false lets the WebView load every link itself instead of handing it to
                // another app.
                return false;

            }

            public override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                // some html pages are too slow to load, so reload once if
                // nothing was loaded after page finished
                if (!pageCommitted && !reloaded)
                {
                    reloaded = true;
                    view.LoadUrl(url);
                }
                base.OnPageFinished(view, url);
            }

            public override void OnPageCommitVisible(Android.Webkit.WebView view, string url)
            {
                // Once set, later OnPageFinished calls skip the reload.
                pageCommitted = true;
            }
        }
    }
}
