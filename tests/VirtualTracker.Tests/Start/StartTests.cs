// Start, version check, connectivity, sign-in, session timeout, walkthrough, app tour, home shell, telemetry and the
// sign-in callback (jobs 1-8, 23, 26), each driven on the phone against the in-process Server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using CarouselView.FormsPlugin.Abstractions;
using Plugin.LatestVersion;
using VirtualTracker.Enums;
using VirtualTracker.Tests.Infrastructure;
using VirtualTracker.ViewModels;
using VirtualTracker.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace VirtualTracker.Tests.Start
{
    /// <summary>
    /// Tests the start of the app: launch, the version check, connectivity, sign-in, session
    /// expiry, the walkthrough, the app tour, the home Shell, telemetry and the sign-in callback.
    /// Each test drives a fresh AppDriver against the shared ServerFixture and checks the page
    /// shown, the values in app storage, or the lines the host prints for browser, dialer and
    /// telemetry calls. Tests that change shared state, such as the store, Console.Error or the
    /// callback launcher, put it back in finally blocks, because the fixture lives for the whole
    /// class.
    /// </summary>
    [Collection("App")]
    public class StartTests : IClassFixture<ServerFixture>, IDisposable
    {
        private readonly ServerFixture server;
        private readonly AppDriver app;

        public StartTests(ServerFixture server)
        {
            this.server = server;
            app = new AppDriver(server);
        }

        public void Dispose() => app.Dispose();

        [Fact]
        public void Job1_StartShowsLoginWithServicesThemeAndPermission()
        {
            // Without sign-in, launch lands on Login and has already set up services, theme
            // resources, the last-active time and the location permission.
            app.Launch();
            Assert.IsType<Login>(app.Page);
            Assert.IsType<LoginViewModel>(app.Page.BindingContext);
            Assert.NotNull(App.GetViewModel<ProfilePageViewModel>());
            Assert.True(Application.Current.Resources.ContainsKey("Primary"));
            // The last-active time written at start is the value that Job5 backdates to force a
            // session timeout.
            Assert.NotNull(app.Stored("LastActiveDateTime"));
            Assert.Equal(PermissionStatus.Granted, Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>().Result);
        }

        [Fact]
        public void Job2_NewerStoreVersionShowsUpdateDialogAndCancelStoresMyVersionKey()
        {
            // A store version above the app's 1.0.0 brings up the update dialog. Cancel stores the
            // current version under MyVersionKey and closes the dialog.
            CrossLatestVersion.StoreVersion = "2.0.0";
            app.Launch();
            Assert.Contains("We noticed you are using an old version (1.0.0)", app.ScreenText());
            app.Run("answer CANCEL");
            Assert.Equal("1.0.0", app.Stored("MyVersionKey"));
            Assert.DoesNotContain("New Version Update", app.ScreenText());
        }

        [Fact]
        public void Job2_UnsupportedVersionShowsForcedDialog()
        {
            // Marks the android 1.0.0 entry as unsupported under the store lock. The finally block
            // restores it, because other tests in this class share the store.
            var android = server.Store.Root["SupportedVersions"].AsArray().First(v => (string)v["Platform"] == "android" && (string)v["Version"] == "1.0.0");
            lock (server.Store.Sync)
                android["IsSupported"] = false;
            try
            {
                CrossLatestVersion.StoreVersion = "2.0.0";
                app.Launch();
                var screen = app.ScreenText();
                Assert.Contains("is no longer supported", screen);
                Assert.Contains("CLOSE", screen);
            }
            finally
            {
                lock (server.Store.Sync)
                    android["IsSupported"] = true;
            }
        }

        [Fact]
        public void Job3_OfflineAlertsOnceAndOnlineShowsLogin()
        {
            app.Launch();
            app.Run("network off");
            // With the network off, one connectivity check raises exactly one "No connection"
            // alert. Turning the network back on shows a new Login page, not the one that was
            // shown before.
            app.Do(() => new BaseViewModel().CheckNetworkConnectivity());
            Assert.Single(Host.Alerts);
            Assert.Equal("No connection", Host.Alerts[0].Title);
            app.Run("answer OK");
            var before = app.Page;
            app.Run("network on");
            Assert.IsType<Login>(app.Page);
            Assert.NotSame(before, app.Page);
        }

        [Fact]
        public void Job4_SignInStoresTokensAndNumbersThenWalkthroughFirstAndHomeAfter()
        {
            // This sign-in lands on the Walkthrough and stores both tokens and the candidate and
            // requisition numbers.
            app.SignIn(false);
            Assert.IsType<Walkthrough>(app.Page);
            // Only the prefix of each token is checked, because the rest changes with each
            // sign-in.
            Assert.StartsWith("eyJ", app.Stored("AccessToken"));
            Assert.StartsWith("eyJ", app.Stored("IdToken"));
            Assert.Equal("C100234", app.Stored("CandiateNumber"));
            Assert.Equal("R55012", app.Stored("RequisitionNumber"));

            // With logincount set to "1" (the value Get started writes in Job6), a new launch goes
            // straight to HomePage.
            app.Store("logincount", "1");
            app.Launch();
            Assert.IsType<HomePage>(Application.Current.MainPage);
        }

        [Fact]
        public void Job5_ExpiredSessionEndsAndShowsLogin()
        {
            app.SignIn(true);
            Assert.IsType<HomePage>(Application.Current.MainPage);
            var logoutUrl = new BaseViewModel().CreateLogoutRequest();
            // The logout URL is the server's endsession endpoint carrying the stored id token as
            // its hint.
            Assert.StartsWith(server.Url + "connect/endsession?id_token_hint=" + app.Stored("IdToken"), logoutUrl);

            // A last-active time 31 minutes in the past counts as expired. The launch prints the
            // logout URL to the browser, returns to Login and clears both tokens.
            app.Store("LastActiveDateTime", DateTime.Now.AddMinutes(-31).ToString());
            Assert.Contains(">> browser: " + logoutUrl, AppDriver.Printed(() => app.Launch()));
            Assert.IsType<Login>(app.Page);
            Assert.Null(app.Stored("AccessToken"));
            Assert.Null(app.Stored("IdToken"));

            // Found during use: a pull to refresh on the Journey tab.
            app.SignIn(true);
            // Computed again because the second sign-in stores a new id token.
            logoutUrl = new BaseViewModel().CreateLogoutRequest();
            app.Store("LastActiveDateTime", DateTime.Now.AddMinutes(-31).ToString());
            var printed = AppDriver.Printed(() => app.Do(() => Host.Refresh(Host.Descendants(app.Page).OfType<RefreshView>().First())));
            Assert.Contains(">> browser: " + logoutUrl, printed);
            Assert.IsType<Login>(app.Page);
            Assert.Null(app.Stored("IdToken"));
        }

        [Fact]
        public void Job6_WalkthroughMovesPlaysAndGetStartedOpensHome()
        {
            app.SignIn(false);
            // The walkthrough uses the plugin's CarouselViewControl; three Next taps from position
            // 0 reach position 3, where Play starts the video.
            var carousel = Host.Descendants(app.Page).OfType<CarouselViewControl>().Single();
            app.Tap("Next");
            app.Tap("Next");
            app.Tap("Next");
            Assert.Equal(3, carousel.Position);
            app.Tap("Play");
            Assert.Equal(VirtualTracker.Controls.VideoStatus.Playing, Host.Descendants(app.Page).OfType<VirtualTracker.Controls.VideoPlayer>().Single().Status);
            // Get started records the first login as "1" and replaces the main page with HomePage.
            app.Tap("Get started");
            Assert.Equal("1", app.Stored("logincount"));
            Assert.IsType<HomePage>(Application.Current.MainPage);
        }

        [Fact]
        public void Job7_AppTourMovesAndEndsOnTheWalkthrough()
        {
            app.Launch();
            app.Tap("Take the app tour");
            Assert.IsType<AppTour>(app.Page);
            var carousel = Host.Descendants(app.Page).OfType<Xamarin.Forms.CarouselView>().Single();
            // The tour has eight pages. The left chevron is hidden on the first page and appears
            // once the carousel moves to position 1.
            Assert.Equal(8, carousel.ItemsSource.Cast<object>().Count());
            Assert.DoesNotContain("chevronleft", app.ScreenText());
            app.Tap(app.Image("chevronright"));
            Assert.Equal(1, carousel.Position);
            Assert.Contains("chevronleft", app.ScreenText());
            app.Tap("Skip Tour");
            // Skip Tour makes a NavigationPage the main page, with the Walkthrough on top.
            Assert.IsType<NavigationPage>(Application.Current.MainPage);
            Assert.IsType<Walkthrough>(app.Page);
        }

        [Fact]
        public void Job8_HomeShellHasFourTabsRoutesAndNotificationIcon()
        {
            app.SignIn(true);
            var shell = Assert.IsType<HomePage>(Application.Current.MainPage);
            var tabs = shell.CurrentItem.Items;
            // The four tabs keep this order, and Journey is selected after sign-in.
            Assert.Equal(new[] { "Support", "Journey", "Notifications", "Profile" }, tabs.Select(t => t.Title));
            Assert.Equal("Journey", shell.CurrentItem.CurrentItem.Title);

            // The notification icon on the third tab switches between the on and off image files.
            app.Do(() => BaseViewModel.Notification.UpdateNotificationIcon(true));
            Assert.Equal("Notification_On.png", ((FileImageSource)tabs[2].Icon).File);
            app.Do(() => BaseViewModel.Notification.UpdateNotificationIcon(false));
            Assert.Equal("notification.png", ((FileImageSource)tabs[2].Icon).File);

            app.Run("open FacilityAccess");
            Assert.IsType<FacilityAccessPage>(app.Page);

            // A new shell (signed in again) replaces this one: the old view model stops following the icon.
            var replaced = (HomePageViewModel)shell.BindingContext;
            // Replaces the Shell, then checks that only the new view model follows the icon change
            // while the old one keeps the off image.
            app.Do(() => Application.Current.MainPage = new HomePage());
            app.Do(() => BaseViewModel.Notification.UpdateNotificationIcon(true));
            Assert.Equal("notification.png", replaced.NotificationIcon);
            Assert.Equal("Notification_On.png", ((HomePageViewModel)Application.Current.MainPage.BindingContext).NotificationIcon);
        }

        [Fact]
        public void Job23_TelemetryReachesAppCenter()
        {
            // Console.Error is redirected to capture the telemetry lines. The finally block
            // restores it even if launch throws, so later tests write to the real stream.
            var log = new StringWriter();
            var stderr = Console.Error;
            Console.SetError(log);
            try
            {
                app.Launch();
                // The tracked event adds the action name to the given properties, as the second
                // assertion shows.
                new BaseViewModel().TrackEvent(TelemetryEventName.Support, TelemetryAction.ClickedonCall, new Dictionary<string, string> { { "Phone", "5035550100" } });
                // A GET to a path the server does not have must be logged as a 404 error. The task
                // is discarded, because only the logged line is checked.
                app.Do(() => _ = VirtualTracker.Common.WebAPIService.Instance.GetAsyncResult("no/such/path"));
            }
            finally
            {
                Console.SetError(stderr);
            }
            var lines = log.ToString();
            Assert.Contains("[AppCenter] start Analytics, Crashes", lines);
            Assert.Contains("[AppCenter] event Support {Phone=5035550100, Action=ClickedonCall}", lines);
            Assert.Contains("[AppCenter] error HttpRequestException: GET no/such/path: 404", lines);
        }

        [Fact]
        public void Job26_SignInCallbackGoesThroughTheHeadsCallbackActivity()
        {
            app.Launch();
            // Wraps the callback launcher to record each callback URI and whether AndroidHost
            // launched it. The finally block restores the launcher for other tests.
            var callbacks = new List<(Uri, bool)>();
            var launcher = WebAuthenticator.CallbackLauncher;
            WebAuthenticator.CallbackLauncher = uri =>
            {
                var launched = AndroidHost.LaunchUri(uri);
                callbacks.Add((uri, launched));
                return launched;
            };
            try
            {
                app.Tap("Sign in");
            }
            finally
            {
                WebAuthenticator.CallbackLauncher = launcher;
            }
            var (callback, byActivity) = Assert.Single(callbacks);
            Assert.Equal("pvt://login", callback.GetLeftPart(UriPartial.Path).TrimEnd('/'));
            Assert.Contains("code=", callback.Query);
            Assert.True(byActivity);
            Assert.IsType<Walkthrough>(app.Page);
        }
    }
}
