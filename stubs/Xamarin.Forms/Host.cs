// Stand-in for Xamarin.Forms' platform side, plumbing for hosts (phone, Android stand-in, tests): main-thread dispatcher, visible page and lifecycle, alerts, element tree, user actions.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public enum HostAlertKind { Alert }

    // An open DisplayAlert waiting for the user's answer.
    public sealed class HostAlert
    {
        internal TaskCompletionSource<string> Result = new TaskCompletionSource<string>();
        public Page Page { get; internal set; }
        public HostAlertKind Kind => HostAlertKind.Alert;
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public string Accept { get; internal set; }
        public string Cancel { get; internal set; }

        // Every button the user can press, in display order.
        public IEnumerable<string> AllButtons => new[] { Accept, Cancel }.Where(b => b != null);
    }

    public static class Host
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>(new ConcurrentQueue<Action>());
        static int mainThreadId = -1;
        static int pendingTimers;
        static bool started;
        static bool visibleUpdateQueued;
        static Page visiblePage;
        static readonly List<HostAlert> alerts = new List<HostAlert>();

        sealed class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Host.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                    d(state);
                else
                    Device.InvokeOnMainThreadAsync(() => d(state)).Wait();
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        public static SynchronizationContext Context { get; } = new MainContext();

        // Makes the calling thread the main (UI) thread and installs the dispatcher's SynchronizationContext on it.
        public static void BindToCurrentThread()
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        // Alternative to the built-in queue: the calling thread is the main thread and all main-thread work is posted to this context.
        public static void SetMainThread(SynchronizationContext context)
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            external = context;
        }

        static SynchronizationContext external;

        public static bool IsMainThread => mainThreadId == -1 || Thread.CurrentThread.ManagedThreadId == mainThreadId;

        // Queues work for the main thread (Device.BeginInvokeOnMainThread).
        public static void Post(Action action)
        {
            if (external != null)
                external.Post(_ => Run(action), null);
            else
                queue.Add(action);
        }

        // Runs now when already on the main thread, else queues.
        public static void OnMain(Action action)
        {
            if (IsMainThread)
                action();
            else
                Post(action);
        }

        // Runs queued work on the calling (main) thread until the queue is empty; returns how many actions ran.
        // Exceptions thrown by app work are passed to UnhandledException (or rethrown when nobody listens).
        public static int Pump()
        {
            var n = 0;
            while (queue.TryTake(out var action))
            {
                n++;
                Run(action);
            }
            return n;
        }

        // Waits up to the timeout for work to arrive and runs it and all that follows; false when nothing came.
        public static bool PumpOne(TimeSpan timeout)
        {
            if (!queue.TryTake(out var action, timeout))
                return false;
            Run(action);
            Pump();
            return true;
        }

        public static int PendingTimers => pendingTimers;

        public static event Action<Exception> UnhandledException;

        static void Run(Action action)
        {
            var prev = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(external ?? Context);
            try
            {
                action();
            }
            catch (Exception e)
            {
                if (UnhandledException == null)
                    throw;
                UnhandledException(e);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(prev);
            }
        }

        internal static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Interlocked.Increment(ref pendingTimers);
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                {
                    timer.Dispose();
                    Interlocked.Decrement(ref pendingTimers);
                }
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        // ---- application and visible page ----

        // Starts the app: OnStart, then the main page appears. Call on the main thread.
        public static void Start(Application app)
        {
            Application.Current = app;
            started = true;
            app.SendStart();
            UpdateVisiblePage();
        }

        // Back to a fresh process's state (tests running the app again): no queued work, open alerts or visible page.
        public static void Reset()
        {
            while (queue.TryTake(out _))
            {
            }
            lock (alerts)
                alerts.Clear();
            visiblePage = null;
            external = null;
            mainThreadId = -1;
            started = false;
            visibleUpdateQueued = false;
        }

        public static void Sleep() => Application.Current?.SendSleep();
        public static void Resume() => Application.Current?.SendResume();

        public static Page VisiblePage => visiblePage;
        public static event Action<Page> VisiblePageChanged;

        // The page the user sees now, from Application.Current.MainPage through modal, NavigationPage and Shell stacks.
        public static Page ComputeVisiblePage()
        {
            var app = Application.Current;
            if (app == null)
                return null;
            var page = app.modalStack.Count > 0 ? app.modalStack[app.modalStack.Count - 1] : app.MainPage;
            return Resolve(page);
        }

        static Page Resolve(Page page)
        {
            for (var i = 0; i < 32 && page != null; i++)
            {
                Page next = null;
                if (page is NavigationPage np)
                    next = np.CurrentPage;
                else if (page is Shell shell)
                    next = shell.CurrentPage;
                if (next == null)
                    return page;
                page = next;
            }
            return page;
        }

        internal static void VisibleMayHaveChanged()
        {
            if (!started || visibleUpdateQueued)
                return;
            visibleUpdateQueued = true;
            Post(UpdateVisiblePage);
        }

        // Re-computes the visible page; the old one disappears, the new one appears and VisiblePageChanged is raised.
        public static void UpdateVisiblePage()
        {
            visibleUpdateQueued = false;
            var now = ComputeVisiblePage();
            if (now == visiblePage)
                return;
            var old = visiblePage;
            visiblePage = now;
            old?.SendDisappearing();
            now?.SendAppearing();
            VisiblePageChanged?.Invoke(now);
        }

        // ---- alerts ----

        public static IReadOnlyList<HostAlert> Alerts
        {
            get
            {
                lock (alerts)
                    return alerts.ToList();
            }
        }

        public static event Action AlertsChanged;

        internal static Task<string> OpenAlert(Page page, string title, string message, string accept, string cancel)
        {
            var a = new HostAlert { Page = page, Title = title, Message = message, Accept = accept, Cancel = cancel };
            lock (alerts)
                alerts.Add(a);
            AlertsChanged?.Invoke();
            return a.Result.Task;
        }

        // Answers the newest open alert that has a button with this text (case-insensitive); the awaiting code resumes through the queue.
        public static bool Answer(string button)
        {
            HostAlert a;
            string chosen;
            lock (alerts)
            {
                a = alerts.LastOrDefault(x => x.AllButtons.Any(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase)));
                if (a == null)
                    return false;
                chosen = a.AllButtons.First(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase));
                alerts.Remove(a);
            }
            AlertsChanged?.Invoke();
            a.Result.SetResult(chosen);
            return true;
        }

        // ---- the element tree ----

        // Logical children in order: layout children, page/content views, templated and item views, gesture recognizers, spans, title views.
        public static IReadOnlyList<Element> Children(Element element) => element.logicalChildren.ToList();

        public static IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in element.logicalChildren.ToList())
            {
                yield return child;
                foreach (var d in Descendants(child))
                    yield return d;
            }
        }

        public static bool IsTappable(Element e)
        {
            if (e is VisualElement ve && !ve.IsEnabled)
                return false;
            if (e is Button || e is ImageButton || e is CheckBox || e is SwipeItem || e is MenuItem)
                return true;
            return GestureList(e).OfType<TapGestureRecognizer>().Any();
        }

        public static bool IsSwipeable(Element e) => e is SwipeView || e is CarouselView;

        static IEnumerable<IGestureRecognizer> GestureList(Element e)
            => (e as View)?.GestureRecognizers ?? (e as GestureElement)?.GestureRecognizers ?? Enumerable.Empty<IGestureRecognizer>();

        // Does what a finger tap does: clicks buttons, toggles check boxes, fires tap recognizers.
        public static bool Tap(Element e)
        {
            // Unlike Xamarin.Forms, where a disabled Button, ImageButton or CheckBox ignores a
            // tap, this runs the action whatever IsEnabled says; only IsTappable looks at it.
            switch (e)
            {
                case Button b:
                    b.SendClicked();
                    return true;
                case ImageButton ib:
                    ib.SendClicked();
                    return true;
                case CheckBox cb:
                    cb.IsChecked = !cb.IsChecked;
                    return true;
                case SwipeItem si:
                    si.OnInvoked();
                    return true;
                case MenuItem mi:
                    mi.Activate();
                    return true;
            }
            // Every tap recognizer fires on a single call, whatever its NumberOfTapsRequired,
            // where Xamarin.Forms waits for that many taps.
            var taps = GestureList(e).OfType<TapGestureRecognizer>().ToList();
            foreach (var tap in taps)
                tap.SendTapped(e);
            return taps.Count > 0;
        }

        public static void Click(Button button) => button.SendClicked();

        public static void Check(CheckBox box, bool isChecked) => box.IsChecked = isChecked;

        public static void Type(InputView input, string text) => input.Text = text;

        // Swipes a view: a carousel moves by one, a SwipeView raises its swipe.
        public static bool Swipe(Element e, SwipeDirection direction)
        {
            if (e is CarouselView cv)
            {
                var count = cv.Items.Count;
                var pos = cv.Position + (direction == SwipeDirection.Left || direction == SwipeDirection.Up ? 1 : -1);
                // Both ends stop the swipe here; a Xamarin.Forms CarouselView with Loop set would
                // wrap around instead.
                if (pos < 0 || pos >= count || !cv.IsSwipeEnabled)
                    return false;
                cv.Position = pos;
                return true;
            }
            var done = false;
            if (e is SwipeView sv)
            {
                sv.SendSwipe(direction);
                done = true;
            }
            return done;
        }

        // Pull to refresh on a RefreshView or ListView.
        public static bool Refresh(Element e)
        {
            if (e is RefreshView rv)
            {
                rv.IsRefreshing = true;
                return true;
            }
            if (e is ListView lv)
            {
                lv.SendRefreshing();
                return true;
            }
            return false;
        }

        // The Android back button: the visible page may handle it, else modal / navigation / shell stacks pop. False when nothing would go back (the app would close).
        public static bool Back()
        {
            var page = visiblePage ?? ComputeVisiblePage();
            if (page != null && page.SendBackButtonPressed())
                return true;
            var app = Application.Current;
            if (app == null)
                return false;
            if (app.modalStack.Count > 0)
            {
                var top = app.modalStack[app.modalStack.Count - 1];
                if (!(top is NavigationPage np && np.CurrentPage != np.RootPage && PopNav(np)) && !(top is Shell s && PopShell(s)))
                    app.PopModal();
                return true;
            }
            var main = app.MainPage;
            if (main is NavigationPage nav)
                return PopNav(nav);
            if (main is Shell shell)
                return PopShell(shell);
            return false;
        }

        static bool PopNav(NavigationPage np)
        {
            if (np.CurrentPage == np.RootPage)
                return false;
            np.PopAsync();
            return true;
        }

        static bool PopShell(Shell shell)
        {
            var section = shell.CurrentItem?.CurrentItem;
            if (section == null || section.PushedCount == 0)
                return false;
            section.Pop();
            return true;
        }
    }
}
