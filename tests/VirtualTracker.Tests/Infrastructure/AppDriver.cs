// The app on the phone for a test: the server's address and a fresh data folder (VIRTUALTRACKER_DATA) set before the app
// reads them, the Forms host reset as in a new process, then the phone (stubs/Device Phone) launches the head's MainLauncher
// activity on the test's thread and runs its commands (tap, answer, network, ...) exactly as typed on the phone.
using System;
using System.IO;
using System.Linq;
using Plugin.LatestVersion;
using Rg.Plugins.Popup.Services;
using VirtualTracker.Device;
using VirtualTracker.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VirtualTracker.Tests.Infrastructure
{
    /// <summary>
    /// One driver per test. Launch can run more than once to restart the app, and Dispose undoes
    /// the process-wide settings and deletes the data folder.
    /// </summary>
    public sealed class AppDriver : IDisposable
    {
        private Phone phone;

        public AppDriver(ServerFixture server)
        {
            // Both variables are set here, before any Launch, because the app reads them when it
            // starts.
            Environment.SetEnvironmentVariable("VIRTUALTRACKER_SERVER", server.Url);
            // A new GUID per driver gives every test an empty data folder, so stored values such
            // as "logincount" never carry over between tests.
            DataFolder = Path.Combine(Path.GetTempPath(), "vt-app-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("VIRTUALTRACKER_DATA", DataFolder);
            // Statics are shared by all tests in the process, so the network, store version and
            // connectivity-message flag start from known values each time.
            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            CrossLatestVersion.StoreVersion = null;
            AppUtilities.IsConnectivityMessageDisplay = false;
        }

        public string DataFolder { get; }

        /// <summary>The page the user sees (under any alert or dialog).</summary>
        public Page Page => Host.VisiblePage;

        /// <summary>Starts (or restarts) the app as the phone does; returns the first screen.</summary>
        public string Launch()
        {
            // The old phone is disposed before the host reset, so a relaunch never leaves two
            // phones attached.
            phone?.Dispose();
            Host.Reset();
            // Popups left from an earlier launch are cleared; the task is not awaited.
            PopupNavigation.Instance.PopAllAsync();
            phone = new Phone();
            // The first screen goes through Check, so a launch that reports "!! " fails at once.
            return Check(phone.Launch(typeof(VirtualTracker.Droid.MainActivity).Assembly));
        }

        /// <summary>Starts the app and signs in through the Login page; returns the screen after it.</summary>
        public string SignIn(bool walkthroughSeen = true)
        {
            // Stored before Launch so the app finds it when it starts; with walkthroughSeen false
            // the fresh folder has no value.
            if (walkthroughSeen)
                Store("logincount", "1");
            Launch();
            return Tap("Sign in");
        }

        /// <summary>One phone command as typed (tap Next, answer CANCEL, network off, ...); returns the screen.</summary>
        public string Run(string command) => Check(phone.Run(command));

        public string Tap(string text) => Run("tap " + text);

        /// <summary>Taps an element that shows no text (an icon): by its number on the screen.</summary>
        public string Tap(Element element) => Run("tap " + (phone.Screen.Numbered.IndexOf(element) + 1));

        /// <summary>Runs app code on the main thread, then waits until the app is idle; returns the screen.</summary>
        public string Do(Action action)
        {
            // The "screen" command is what waits for the app to settle after the action, so its
            // result shows the action's effect.
            action();
            return Run("screen");
        }

        public string ScreenText() => Run("screen");

        /// <summary>The shown image whose source names the text (icons have no text).</summary>
        public Image Image(string source) => Host.Descendants(Page).OfType<Image>().First(i => i.IsVisible && $"{i.Source}".Contains(source));

        public string Stored(string key) => LocalStorageHelper.GetValue(key);

        public void Store(string key, string value) => LocalStorageHelper.StoreValue(key, value);

        /// <summary>What the app and the phone's device services printed (events, >> browser: ..., >> dialer: ...) while the action ran.</summary>
        public static string Printed(Action action)
        {
            // Output and errors share one writer so their order is kept; both are restored in
            // finally even if the action throws, and the text is then lost with the exception.
            var (oldOut, oldError) = (Console.Out, Console.Error);
            var text = new StringWriter();
            Console.SetOut(text);
            Console.SetError(text);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldError);
            }
            return text.ToString();
        }

        // The phone's and the app's errors ("!! ...") fail the test.
        private static string Check(string screen)
        {
            // The marker counts only at a line start (the first line or after "\n"), so "!! "
            // inside a line does not fail.
            if (screen.StartsWith("!! ") || screen.Contains("\n!! "))
                throw new InvalidOperationException(screen);
            return screen;
        }

        public void Dispose()
        {
            phone?.Dispose();
            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            CrossLatestVersion.StoreVersion = null;
            try
            {
                // Recursive delete. A file still held open (IO or access error) leaves the folder
                // in temp rather than failing the test.
                Directory.Delete(DataFolder, true);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
