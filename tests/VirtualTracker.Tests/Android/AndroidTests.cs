// The Android head's tab badge (job 22), renderers (24) and ClearCookies (25), driven on the phone against the in-process Server.
using System;
using System.IO;
using System.Linq;
using Android.Graphics.Drawables;
using Android.Webkit;
using VirtualTracker.Controls;
using VirtualTracker.Droid.Renderer;
using VirtualTracker.Tests.Infrastructure;
using VirtualTracker.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using AButton = Android.Widget.Button;
using Resource = VirtualTracker.Droid.Resource;
using AWebView = Android.Webkit.WebView;

namespace VirtualTracker.Tests.AndroidHead
{
    /// <summary>
    /// Joining the "App" collection keeps these tests from running in parallel with the other
    /// classes in that collection. xUnit builds a new instance of this class for every test but
    /// shares one ServerFixture across all of them.
    /// </summary>
    [Collection("App")]
    public class AndroidTests : IClassFixture<ServerFixture>, IDisposable
    {
        /// <summary>
        /// Shared by every test in the class. A test that changes its Store puts the Notifications
        /// back in a finally block, so later tests see the seed again.
        /// </summary>
        private readonly ServerFixture server;
        /// <summary>
        /// Belongs to the current test only; it is created in the constructor and released in
        /// Dispose.
        /// </summary>
        private readonly AppDriver app;

        public AndroidTests(ServerFixture server)
        {
            this.server = server;
            // A fresh AppDriver for each test, built against the shared server.
            app = new AppDriver(server);
        }

        /// <summary>
        /// xUnit calls this after each test, so every AppDriver is released before the next test
        /// builds its own.
        /// </summary>
        public void Dispose() => app.Dispose();

        /// <summary>
        /// Gives the main page's tabs as one line of text, which the assertions match. A leading *
        /// marks the selected tab, brackets hold the icon name, and a number in parentheses is the
        /// badge count.
        /// </summary>
        private string Tabs() => AndroidHost.Describe(Application.Current.MainPage);

        /// <summary>
        /// Finds the first RefreshView under the current page and fires its refresh inside app.Do,
        /// which makes the app fetch its data again.
        /// </summary>
        private void PullToRefresh() => app.Do(() => Host.Refresh(Host.Descendants(app.Page).OfType<RefreshView>().First()));

        [Fact]
        public void Job22_UnreadCountShowsOnTheNotificationsTabBadge()
        {
            // A deep copy taken before any change, so the finally block can restore the store
            // exactly as it was.
            var saved = server.Store.Notifications.DeepClone();
            // Last throws if the seed has no unread notification, so the seed must hold at least
            // one. This notification becomes the template for the copies and is the one left
            // unread later.
            var last = server.Store.Notifications.Last(n => !(bool)n["IsRead"]);
            try
            {
                // The server reads the store while it serves requests, so changes are made under
                // Sync. Ids 100 to 108 add nine unread copies; with the seed's two unread (see
                // Job24) the count becomes 2 + 9 = 11.
                lock (server.Store.Sync)
                    for (var id = 100; id < 109; id++)
                    {
                        var copy = last.DeepClone();
                        copy["NotificationId"] = id;
                        copy["NotificationTitle"] = "Reminder " + id;
                        server.Store.Notifications.Add(copy);
                    }
                // Signing in after seeding means the first load already sees the eleven unread
                // notifications.
                app.SignIn();
                Assert.IsType<CustomShellTabRenderer>(AndroidHost.RendererFor(Application.Current.MainPage));
                // The badge TextView is fetched once and checked again after the refresh, so the
                // same native view must have its background swapped.
                var badge = AndroidHost.NativeViewFor(Application.Current.MainPage).FindViewById<Android.Widget.TextView>(Resource.Id.tvTabCount);
                Assert.Equal("11", app.Stored("NotificationCount"));
                Assert.Contains("Notifications [notificationUnselected] (11)", Tabs());
                // A two-digit count uses the wide badge background; after the drop to one unread,
                // the plain background comes back.
                Assert.Equal(Resource.Layout.Badge_background_2_digit, badge.BackgroundResource);

                // Every notification except the template is marked read, leaving exactly one
                // unread.
                lock (server.Store.Sync)
                    foreach (var n in server.Store.Notifications.Where(n => n != last))
                        n["IsRead"] = true;
                // Pulling to refresh makes the app fetch the count again, so the tab and badge
                // pick up the change.
                PullToRefresh();
                Assert.Contains("(1)", Tabs());
                Assert.Equal(Resource.Layout.Badge_background, badge.BackgroundResource);

                // Opening the last unread notification marks it read, which brings the stored
                // count to "0".
                app.Tap("Notifications");
                app.Tap(last["NotificationTitle"].ToString());
                Assert.Equal("0", app.Stored("NotificationCount"));
                Assert.DoesNotContain("(", Tabs());
                // At zero the badge frame is removed from the tab view, not just emptied, so the
                // lookup returns null.
                Assert.Null(AndroidHost.NativeViewFor(Application.Current.MainPage).FindViewById<Android.Widget.FrameLayout>(Resource.Id.badge));
            }
            finally
            {
                // Replacing the whole array both drops the nine added copies and undoes the read
                // flags.
                lock (server.Store.Sync)
                    server.Store.Root["Notifications"] = saved;
            }
        }

        [Fact]
        public void Job24_RenderersSetWebViewsButtonEntryFrameAndTabIcons()
        {
            app.SignIn();
            // Just after sign-in, Journey is the selected tab, its icon has no "Unselected"
            // suffix, and the badge shows the seed's two unread.
            Assert.Equal("tabs: Support [homeUnselected] | *Journey [activity] | Notifications [notificationUnselected] (2) | Profile [moreUnselected]", Tabs());
            app.Tap("Support");
            // Selecting another tab swaps icons: the newly selected tab gets the plain icon and
            // Journey goes back to its unselected one.
            Assert.StartsWith("tabs: *Support [home] | Journey [activityUnselected]", Tabs());

            app.Tap("Journey");
            app.Tap("Review Offer Letter");
            app.Tap("Offer Letter.pdf");
            Assert.IsType<PDFViewer>(app.Page);
            // The PDFView's native view is an Android WebView, so its Url and Settings can be read
            // directly.
            var pdf = (AWebView)AndroidHost.NativeViewFor(Host.Descendants(app.Page).OfType<PDFView>().Single());
            // A PDF is not loaded directly. It goes to an online document viewer, with its own
            // address escaped by Uri.EscapeDataString into the url parameter.
            Assert.Equal("https://drive.google.com/viewerng/viewer?embedded=true&url=" + Uri.EscapeDataString(server.Url + "files/offer-letter.pdf"), pdf.Url);
            // The WebView's app cache is placed in the "cache" folder inside the app's data
            // folder.
            Assert.Equal(Path.Combine(app.DataFolder, "cache"), pdf.Settings.AppCachePath);
            // Pinch zoom stays on while the on-screen zoom buttons stay hidden.
            Assert.True(pdf.Settings.BuiltInZoomControls && !pdf.Settings.DisplayZoomControls);
            app.Run("back");

            app.Tap("Review the benefits overview");
            Assert.IsType<InAppBrowser>(app.Page);
            var web = (AWebView)AndroidHost.NativeViewFor(Host.Descendants(app.Page).OfType<CustomWebView>().Single());
            // A page that is not a PDF loads at its own address in CustomWebView, with no viewer
            // in front of it.
            Assert.Equal(server.Url + "pages/benefits", web.Url);
            Assert.True(web.Settings.JavaScriptEnabled && web.Settings.AppCacheEnabled);
            Assert.Equal(WebSettings.PluginState.On, web.Settings.Plugins);
            // JavaScript is on, but pages loaded from file URLs may not read other files or other
            // origins.
            Assert.False(web.Settings.AllowUniversalAccessFromFileURLs || web.Settings.AllowFileAccessFromFileURLs);
            Assert.Equal("MyWebviewClient", web.WebViewClient.GetType().Name);
            app.Run("back");

            // A PDF link goes to the viewer escaped, its own characters kept in its url parameter.
            app.Do(() =>
            {
                // The in-app browser reads its address from this static field, so it must be set
                // before the route is pushed. The & in the file name has to reach the viewer as
                // %26 inside the url parameter.
                Helpers.AppUtilities.InAppBrowserURL = server.Url + "files/terms&conditions.pdf";
                Shell.Current.GoToAsync("InAppBrowser");
            });
            web = (AWebView)AndroidHost.NativeViewFor(Host.Descendants(app.Page).OfType<CustomWebView>().Single());
            Assert.Equal("https://drive.google.com/viewerng/viewer?embedded=true&url=" + Uri.EscapeDataString(server.Url + "files/terms&conditions.pdf"), web.Url);
            app.Run("back");
            app.Do(() =>
            {
                // With a query string in the address, only the viewer prefix is checked; the test
                // does not compare how the query is escaped.
                Helpers.AppUtilities.InAppBrowserURL = server.Url + "files/offer-letter.pdf?v=1.2";
                Shell.Current.GoToAsync("InAppBrowser");
            });
            web = (AWebView)AndroidHost.NativeViewFor(Host.Descendants(app.Page).OfType<CustomWebView>().Single());
            Assert.StartsWith("https://drive.google.com/viewerng/viewer?embedded=true&url=", web.Url);

            // A throwaway page pushed onto the Shell stack, so each custom control goes through
            // its renderer without any app screen.
            var button = new CustomButton { Text = "Next" };
            var curved = new CustomEntry { CornerRadius = 10, BorderColor = Color.Red, BackgroundColor = Color.White };
            var square = new CustomEntry { IsCurvedCornersEnabled = false };
            var frame = new CustomFrame { CornerRadius = new CornerRadius(1, 2, 3, 4) };
            var page = new ContentPage { Content = new StackLayout { Children = { button, curved, square, frame } } };
            app.Do(() => Shell.Current.Navigation.PushAsync(page));
            var native = (AButton)AndroidHost.NativeViewFor(button);
            Assert.Equal("Next", native.Text);
            // AllCaps is off, so the button shows "Next" as written rather than upper-cased.
            Assert.False(native.AllCaps);
            var rounded = AndroidHost.NativeViewFor(curved);
            var shape = (GradientDrawable)rounded.Background;
            // A CornerRadius of 10 comes out as a radius of 20f on the drawable, together with a
            // 2-pixel red stroke and a white fill.
            Assert.Equal((20f, 2, "#FFFF0000", "#FFFFFFFF"), (shape.CornerRadius, shape.StrokeWidth, shape.StrokeColor.ToString(), shape.Color.ToString()));
            // With curved corners turned off, the entry gets no background drawable at all.
            Assert.Null(AndroidHost.NativeViewFor(square).Background);
            foreach (var entry in new[] { rounded, AndroidHost.NativeViewFor(square) })
                Assert.Equal((24, 24), (entry.PaddingLeft, entry.PaddingRight));
            var card = (GradientDrawable)AndroidHost.NativeViewFor(frame).Background;
            // CornerRadii holds x/y pairs in the order top-left, top-right, bottom-right,
            // bottom-left, each value doubled. So CornerRadius(1,2,3,4), given as top-left,
            // top-right, bottom-left, bottom-right, becomes 2,2 then 4,4 then 8,8 (bottom-right)
            // then 6,6 (bottom-left).
            Assert.Equal(new float[] { 2, 2, 4, 4, 8, 8, 6, 6 }, card.CornerRadii);
            // The same drawable object read earlier is updated in place when the property changes:
            // 5 doubles to 10 in all eight slots.
            app.Do(() => frame.CornerRadius = new CornerRadius(5));
            Assert.All(card.CornerRadii, r => Assert.Equal(10f, r));
        }

        [Fact]
        public void Job25_SignOutClearsCookiesWebStorageAndDataFilesButLib()
        {
            app.SignIn();
            // Cookies and web storage are set for the server's address so the sign-out has
            // something to clear.
            CookieManager.Instance.SetCookie(server.Url, "session=abc; Path=/");
            CookieManager.Instance.SetCookie(server.Url, "idsrv=xyz; Max-Age=3600");
            WebStorage.Instance.SetItem(server.Url, "token", "abc");
            // One file under "lib", one under "cache" and one under "files". Only the "lib" file
            // is expected to survive the sign-out.
            var lib = Path.Combine(app.DataFolder, "lib", "libmonodroid.so");
            foreach (var file in new[] { lib, Path.Combine(app.DataFolder, "cache", "web", "page.html"), Path.Combine(app.DataFolder, "files", "notes.txt") })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, "x");
            }

            // Setting the last-activity time 31 minutes back lets the next refresh find the
            // session expired and sign the user out.
            app.Store("LastActiveDateTime", DateTime.Now.AddMinutes(-31).ToString());
            PullToRefresh();
            Assert.IsType<Login>(app.Page);
            Assert.False(CookieManager.Instance.HasCookies());
            Assert.Equal(0, WebStorage.Instance.Count);
            // Afterwards only the lib file remains, and only its folder is left at the top of the
            // data folder.
            Assert.Equal(new[] { lib }, Directory.GetFiles(app.DataFolder, "*", SearchOption.AllDirectories));
            Assert.Equal(new[] { Path.GetDirectoryName(lib) }, Directory.GetDirectories(app.DataFolder));
        }
    }
}
