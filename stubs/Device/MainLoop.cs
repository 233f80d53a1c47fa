// The phone's main thread: it pumps the Forms dispatcher (Host), reports the app's exceptions and waits until the app is idle.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Linq;
using Xamarin.Forms;

namespace VirtualTracker.Device
{
    public class MainLoop : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        readonly ConcurrentDictionary<object, DateTime> requests = new ConcurrentDictionary<object, DateTime>();
        readonly IDisposable subscription;

        // Makes the calling thread the app's main thread (Forms' dispatcher) and starts following HTTP requests.
        public MainLoop()
        {
            Host.BindToCurrentThread();
            Host.UnhandledException += Report;
            subscription = DiagnosticListener.AllListeners.Subscribe(this);
        }

        public static void Report(Exception e)
        {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null)
                e = e.InnerException;
            Console.WriteLine($"!! {e.GetType().Name}: {e.Message}");
        }

        // Runs queued main-thread work for up to the timeout.
        public void Pump(int timeoutMs) => Host.PumpOne(TimeSpan.FromMilliseconds(timeoutMs));

        // HTTP requests in flight, except long-lived ones (a hub connection, a long poll).
        int PendingRequests() => requests.Values.Count(started => DateTime.UtcNow - started < TimeSpan.FromSeconds(5));

        static int PendingOperations() => (int)(typeof(Host).GetProperty("PendingOperations")?.GetValue(null) ?? 0);

        // Pumps until the queue has been empty, with no HTTP request in flight and no new async void work or timer
        // (unless the app waits for the user), for a quiet period; at most maxMs.
        public void WaitIdle(Func<bool> waitingForUser, int quietMs = 150, int maxMs = 15000)
        {
            var clock = Stopwatch.StartNew();
            int operations = PendingOperations(), timers = Host.PendingTimers;
            var lastBusy = 0L;
            while (clock.ElapsedMilliseconds < maxMs)
            {
                if (Host.PumpOne(TimeSpan.FromMilliseconds(10)))
                {
                    lastBusy = clock.ElapsedMilliseconds;
                    continue;
                }
                bool background = clock.ElapsedMilliseconds < 6000 && !waitingForUser()
                    && (PendingOperations() > operations || Host.PendingTimers > timers);
                if (PendingRequests() > 0 || background)
                    lastBusy = clock.ElapsedMilliseconds;
                else if (clock.ElapsedMilliseconds - lastBusy >= quietMs)
                    return;
            }
        }

        void IObserver<DiagnosticListener>.OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut"));
        }

        void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> e)
        {
            var request = e.Value?.GetType().GetProperty("Request")?.GetValue(e.Value);
            if (request == null)
                return;
            if (e.Key.EndsWith(".Start"))
                requests[request] = DateTime.UtcNow;
            else if (e.Key.EndsWith(".Stop"))
                requests.TryRemove(request, out _);
        }

        void IObserver<DiagnosticListener>.OnCompleted() { }
        void IObserver<DiagnosticListener>.OnError(Exception error) { }
        void IObserver<KeyValuePair<string, object>>.OnCompleted() { }
        void IObserver<KeyValuePair<string, object>>.OnError(Exception error) { }
    }
}
