// Stand-in for the Android phone's user and system: runs one command line as a finger (or Android) would — tap, type, check,
// swipe, back, answer, open a link, network on/off — waits until the app is idle and returns the printed screen.
using System;
using System.Linq;
using System.Reflection;
using System.Text;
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

    public class Phone : IDisposable
    {
        readonly StringBuilder output = new StringBuilder();
        readonly MainLoop loop;

        // Makes the calling thread the app's main thread.
        public Phone()
        {
            loop = new MainLoop(Report);
        }

        public Screen Screen { get; } = new Screen();

        public void Dispose() => loop.Dispose();

        // True once back at the first page has closed the app.
        public bool Closed { get; private set; }

        // Starts the head's MainLauncher activity (default: the assembly VirtualTracker.Android) and returns the first screen.
        public string Launch(Assembly head = null)
        {
            loop.Mark();
            Execute(() => AndroidHost.Launch(head ?? Assembly.Load("VirtualTracker.Android")));
            return Show();
        }

        // Runs one command line as typed; returns the "!! ..." lines, if any, and the screen once the app is idle.
        public string Run(string line)
        {
            loop.Mark();
            Execute(() => Command(line.Trim()));
            return Show();
        }

        // Runs the app's main-thread work for a while (between commands); returns what it reported.
        public string Idle(int ms)
        {
            loop.Pump(ms);
            return TakeOutput();
        }

        string TakeOutput()
        {
            var text = output.ToString();
            output.Clear();
            return text;
        }

        void Report(Exception e)
        {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null)
                e = e.InnerException;
            output.AppendLine($"!! {e.GetType().Name}: {e.Message}");
        }

        string Show()
        {
            loop.WaitIdle(() => Host.Alerts.Count > 0 || PopupNavigation.Instance.PopupStack.Count > 0);
            return TakeOutput() + (Closed ? "" : Screen.Print());
        }

        void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (PhoneError e)
            {
                output.AppendLine("!! " + e.Message);
            }
            catch (Exception e)
            {
                Report(e);
            }
        }

        void Command(string line)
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
                    Await(Shell.Current.GoToAsync(rest));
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

        string Unquote(string s) => s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;

        // `"some text" value` or `word value`.
        (string, string) SplitTarget(string rest)
        {
            int end = rest.StartsWith("\"") ? rest.IndexOf('"', 1) : rest.IndexOf(' ');
            if (end < 0)
                return (Unquote(rest), "");
            var target = rest.StartsWith("\"") ? rest.Substring(1, end - 1) : rest.Substring(0, end);
            var value = end + 1 < rest.Length ? rest.Substring(end + 1).TrimStart() : "";
            return (target, Unquote(value));
        }

        // A number on the last screen, or a text shown there: the usable element showing it or holding it.
        object Find(string target, Func<object, bool> wanted)
        {
            if (target.Length == 0)
                throw new PhoneError("which element? give its number or its text");
            if (target == "<-")
                return Screen.Numbered.OfType<UpButton>().FirstOrDefault() ?? throw new PhoneError("no back arrow on the screen");
            if (int.TryParse(target, out var n))
            {
                if (n < 1 || n > Screen.Numbered.Count)
                    throw new PhoneError($"no element [{n}] on the screen");
                return Screen.Numbered[n - 1];
            }
            var shown = Screen.Shown.Where(s => s.Text != null).ToList();
            foreach (var exact in new[] { true, false })
            {
                foreach (var (element, text) in shown)
                {
                    bool match = exact ? string.Equals(text.Trim(), target, StringComparison.OrdinalIgnoreCase)
                        : text.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0;
                    if (!match)
                        continue;
                    for (Element e = element; e != null && !(e is Page); e = e.Parent)
                        if (Screen.Numbered.Contains(e) && (wanted == null || wanted(e)))
                            return e;
                }
            }
            throw new PhoneError($"nothing usable shows \"{target}\"");
        }

        void Tap(object target)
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
                case AlertButton button:
                    Host.Answer(button.Text);
                    return;
                case UpButton up:
                    if (up.Page.Parent is NavigationPage np)
                        Await(np.PopAsync());
                    else
                        Await(Shell.Current.GoToAsync(".."));
                    return;
            }
            if (!Host.Tap((Element)target))
                throw new PhoneError("nothing happens");
        }

        void Check(object target)
        {
            if (target is CheckBox box)
                Host.Check(box, !box.IsChecked);
            else
                throw new PhoneError("not a check box");
        }

        void Swipe(string rest)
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
                if (!cc.IsSwipeEnabled)
                    throw new PhoneError("this carousel does not swipe");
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
        void Back()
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
                Closed = true;
                output.AppendLine(">> the app closed");
            }
        }

        // Presses a button of the open alert, dialog or popup.
        void Answer(string button)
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

        async void Await(System.Threading.Tasks.Task task)
        {
            try
            {
                await task;
            }
            catch (Exception e)
            {
                Report(e);
            }
        }
    }
}
