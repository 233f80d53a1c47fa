// Stand-in for the Android phone: launches the head's MainLauncher activity, prints the screen after each command read
// from standard input, and does what a finger (or the system) would do: tap, type, check, swipe, back, answer, open a link.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace VirtualTracker.Device
{
    public class PhoneError : Exception
    {
        public PhoneError(string message) : base(message) { }
    }

    public static class Program
    {
        static readonly Screen screen = new Screen();
        static MainLoop loop;

        public static int Main(string[] args)
        {
            loop = new MainLoop();
            var script = Console.IsInputRedirected;
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            loop.Mark();
            Execute(() => AndroidHost.Launch(Assembly.Load("VirtualTracker.Android")));
            Show();
            while (true)
            {
                string line;
                while (!lines.TryTake(out line, 0))
                {
                    if (lines.IsCompleted)
                        return 0;
                    loop.Pump(20);
                }
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (script)
                    Console.WriteLine("> " + line);
                if (line == "quit")
                    return 0;
                loop.Mark();
                Execute(() => Command(line));
                Show();
            }
        }

        static void Show()
        {
            loop.WaitIdle(() => Host.Alerts.Count > 0 || PopupNavigation.Instance.PopupStack.Count > 0);
            Console.Write(screen.Print());
        }

        static void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (PhoneError e)
            {
                Console.WriteLine("!! " + e.Message);
            }
            catch (Exception e)
            {
                MainLoop.Report(e);
            }
        }

        static void Command(string line)
        {
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "screen":
                    break;
                case "tap":
                    Tap(Find(Unquote(rest), e => e is ShellSection || e is InputView || Host.IsTappable((Element)e)));
                    break;
                case "check":
                    Check(Find(Unquote(rest), e => e is CheckBox));
                    break;
                case "type":
                    var (target, value) = SplitTarget(rest);
                    if (!(Find(target, e => e is InputView) is InputView input))
                        throw new PhoneError($"{target} is not a text field");
                    Host.Type(input, value);
                    break;
                case "swipe":
                    Swipe(rest);
                    break;
                case "back":
                    Back();
                    break;
                case "answer":
                    Answer(Unquote(rest));
                    break;
                case "open":
                    if (Shell.Current == null)
                        throw new PhoneError("no Shell to open " + rest);
                    Open(rest);
                    break;
                case "network":
                    if (rest != "on" && rest != "off")
                        throw new PhoneError("network on|off");
                    Connectivity.SetNetworkAccess(rest == "on" ? NetworkAccess.Internet : NetworkAccess.None);
                    break;
                default:
                    throw new PhoneError("unknown command: " + verb + " (tap, type, check, swipe, back, answer, open, network, screen, quit)");
            }
        }

        static string Unquote(string s) => s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;

        // `"some text" value` or `word value`.
        static (string, string) SplitTarget(string rest)
        {
            int end = rest.StartsWith("\"") ? rest.IndexOf('"', 1) : rest.IndexOf(' ');
            if (end < 0)
                return (Unquote(rest), "");
            var target = rest.StartsWith("\"") ? rest.Substring(1, end - 1) : rest.Substring(0, end);
            var value = end + 1 < rest.Length ? rest.Substring(end + 1).TrimStart() : "";
            return (target, Unquote(value));
        }

        // A number on the last screen, or a text shown there: the usable element showing it or holding it.
        static object Find(string target, Func<object, bool> wanted)
        {
            if (target.Length == 0)
                throw new PhoneError("which element? give its number or its text");
            if (int.TryParse(target, out var n))
            {
                if (n < 1 || n > screen.Numbered.Count)
                    throw new PhoneError($"no element [{n}] on the screen");
                return screen.Numbered[n - 1];
            }
            var shown = screen.Shown.Where(s => s.Text != null).ToList();
            foreach (var exact in new[] { true, false })
            {
                foreach (var (element, text) in shown)
                {
                    bool match = exact ? string.Equals(text.Trim(), target, StringComparison.OrdinalIgnoreCase)
                        : text.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0;
                    if (!match)
                        continue;
                    for (Element e = element; e != null; e = e.Parent)
                        if (screen.Numbered.Contains(e) && (wanted == null || wanted(e)))
                            return e;
                }
            }
            throw new PhoneError($"nothing usable shows \"{target}\"");
        }

        static void Tap(object target)
        {
            switch (target)
            {
                case ShellSection section:
                    var item = (ShellItem)section.Parent;
                    if (item.CurrentItem == section)
                        section.PopToRoot();
                    else
                        item.CurrentItem = section;
                    return;
                case InputView input:
                    input.Focus();
                    return;
            }
            if (!Host.Tap((Element)target))
                throw new PhoneError("nothing happens");
        }

        static void Check(object target)
        {
            if (target is CheckBox box)
                Host.Check(box, !box.IsChecked);
            else
                throw new PhoneError("not a check box");
        }

        static void Swipe(string rest)
        {
            var direction = SwipeDirection.Left;
            var words = rest.Split(' ');
            if (words.Length > 1 && Enum.TryParse<SwipeDirection>(words[words.Length - 1], true, out var d))
            {
                direction = d;
                rest = string.Join(" ", words.Take(words.Length - 1));
            }
            var target = Find(Unquote(rest), e => !(e is ShellSection) && !Host.IsTappable((Element)e) || Host.IsSwipeable((Element)e));
            if (target is CarouselView.FormsPlugin.Abstractions.CarouselViewControl cc)
            {
                var position = cc.Position + (direction == SwipeDirection.Left || direction == SwipeDirection.Up ? 1 : -1);
                if (position < 0 || position >= (cc.ItemsSource?.Cast<object>().Count() ?? 0))
                    throw new PhoneError("no more slides that way");
                cc.Position = position;
            }
            else if (!(direction == SwipeDirection.Down && Host.Refresh((Element)target)) && !Host.Swipe((Element)target, direction)
                && !Host.Refresh((Element)target))
                throw new PhoneError("nothing moves");
        }

        // The Android back button: an open alert is cancelled; else the activity handles it as on Android.
        static void Back()
        {
            var alert = Host.Alerts.LastOrDefault();
            if (alert != null)
            {
                Host.Answer(alert.Cancel ?? alert.AllButtons.Last());
                return;
            }
            var activity = AndroidHost.CurrentActivity;
            activity.OnBackPressed();
            if (activity.IsFinishing)
            {
                Console.WriteLine(">> the app closed");
                Environment.Exit(0);
            }
        }

        // Presses a button of the open alert, dialog or popup.
        static void Answer(string button)
        {
            if (Host.Answer(button))
                return;
            Screen.CurrentPage(out var dialogs);
            var tops = dialogs.AsEnumerable().Reverse().Concat(PopupNavigation.Instance.PopupStack.Reverse());
            var found = tops.SelectMany(p => Host.Descendants(p)).OfType<Button>()
                .FirstOrDefault(b => b.IsVisible && string.Equals(b.Text, button, StringComparison.OrdinalIgnoreCase));
            if (found == null)
                throw new PhoneError($"no alert or dialog with the button \"{button}\"");
            Host.Click(found);
        }

        static async void Open(string route)
        {
            try
            {
                await Shell.Current.GoToAsync(route);
            }
            catch (Exception e)
            {
                MainLoop.Report(e);
            }
        }
    }
}
