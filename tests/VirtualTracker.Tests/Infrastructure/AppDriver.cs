// The app on the phone for a test: a fresh data folder (VIRTUALTRACKER_DATA) and the server's address set before the app reads
// them, the head's MainLauncher activity launched on the test's thread as the phone does (stubs/Device MainLoop), the screen
// read with the phone's Screen, and fingers: tap a shown text, answer an alert or dialog, run anything on the main thread.
using System;
using System.IO;
using System.Linq;
using Plugin.LatestVersion;
using Rg.Plugins.Popup.Services;
using PhoneScreen = VirtualTracker.Device.Screen;
using MainLoop = VirtualTracker.Device.MainLoop;
using VirtualTracker.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace VirtualTracker.Tests.Infrastructure
{
    public sealed class AppDriver : IDisposable
    {
        private MainLoop loop;

        public AppDriver(ServerFixture server)
        {
            Environment.SetEnvironmentVariable("VIRTUALTRACKER_SERVER", server.Url);
            DataFolder = Path.Combine(Path.GetTempPath(), "vt-app-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("VIRTUALTRACKER_DATA", DataFolder);
            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            CrossLatestVersion.StoreVersion = null;
            AppUtilities.IsConnectivityMessageDisplay = false;
        }

        public string DataFolder { get; }

        /// <summary>The page the user sees (under any alert or dialog).</summary>
        public Page Page => Host.VisiblePage;

        /// <summary>Starts (or restarts) the app as the phone does, and waits until it is idle.</summary>
        public void Launch()
        {
            loop = new MainLoop();
            Do(() => AndroidHost.Launch(typeof(VirtualTracker.Droid.MainActivity).Assembly));
        }

        /// <summary>Runs an action on the main thread and waits until the app is idle again.</summary>
        public void Do(Action action)
        {
            loop.Mark();
            action();
            loop.WaitIdle(() => Host.Alerts.Count > 0 || PopupNavigation.Instance.PopupStack.Count > 0);
        }

        /// <summary>The screen as the phone prints it.</summary>
        public string ScreenText() => new PhoneScreen().Print();

        /// <summary>Taps the usable element showing the text (exactly, else containing it).</summary>
        public void Tap(string text)
        {
            var screen = new PhoneScreen();
            screen.Print();
            var shown = screen.Shown.Where(s => s.Text != null).ToList();
            var element = shown.Where(s => string.Equals(s.Text.Trim(), text, StringComparison.OrdinalIgnoreCase))
                .Concat(shown.Where(s => s.Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0))
                .Select(s => Usable(screen, s.Element)).FirstOrDefault(e => e != null)
                ?? throw new InvalidOperationException($"nothing usable shows \"{text}\" on\n{screen.Print()}");
            Do(() =>
            {
                if (element is ShellSection section)
                    ((ShellItem)section.Parent).CurrentItem = section;
                else if (!Host.Tap(element))
                    throw new InvalidOperationException("nothing happens on " + text);
            });
        }

        /// <summary>Presses a button of the open alert or dialog.</summary>
        public void Answer(string button)
        {
            Do(() =>
            {
                if (Host.Answer(button))
                    return;
                PhoneScreen.CurrentPage(out var dialogs);
                var found = dialogs.SelectMany(Host.Descendants).OfType<Button>()
                    .First(b => b.IsVisible && string.Equals(b.Text, button, StringComparison.OrdinalIgnoreCase));
                Host.Click(found);
            });
        }

        public void Network(bool on) => Do(() => Connectivity.SetNetworkAccess(on ? NetworkAccess.Internet : NetworkAccess.None));

        public string Stored(string key) => LocalStorageHelper.GetValue(key);

        public void Store(string key, string value) => LocalStorageHelper.StoreValue(key, value);

        private static Element Usable(PhoneScreen screen, Element element)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                if (screen.Numbered.Contains(e))
                    return e;
            }
            return null;
        }

        public void Dispose()
        {
            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            CrossLatestVersion.StoreVersion = null;
            try
            {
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
