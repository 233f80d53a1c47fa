// The phone's main thread: a SynchronizationContext the phone pumps (Forms' dispatcher posts to it), the app's exceptions
// printed, and the wait until the app is idle.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Linq;
using System.Threading;
using Xamarin.Forms;

namespace VirtualTracker.Device
{
    public class MainLoop : SynchronizationContext, IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>, IDisposable
    {
        readonly BlockingCollection<(SendOrPostCallback, object, ManualResetEventSlim)> queue = new BlockingCollection<(SendOrPostCallback, object, ManualResetEventSlim)>();
        readonly ConcurrentDictionary<object, DateTime> requests = new ConcurrentDictionary<object, DateTime>();
        readonly int mainThread = Environment.CurrentManagedThreadId;
        readonly IDisposable subscription;
        readonly Action<Exception> report;
        int operations, markedOperations, markedTimers;

        // Makes the calling thread the app's main thread: Forms' dispatcher and every await on it post here. Follows HTTP requests.
        public MainLoop(Action<Exception> report)
        {
            this.report = report;
            SetSynchronizationContext(this);
            Host.SetMainThread(this);
            Host.UnhandledException += report;
            subscription = DiagnosticListener.AllListeners.Subscribe(this);
        }

        public void Dispose()
        {
            Host.UnhandledException -= report;
            subscription.Dispose();
        }

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state, null));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == mainThread)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            queue.Add((d, state, done));
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        // Runs at most one queued item, waiting up to the timeout for one. The app's exceptions are printed, not thrown.
        public bool Pump(int timeoutMs)
        {
            if (!queue.TryTake(out var item, timeoutMs))
                return false;
            try
            {
                item.Item1(item.Item2);
            }
            catch (Exception e)
            {
                report(e);
            }
            item.Item3?.Set();
            return true;
        }

        // HTTP requests in flight, except long-lived ones (a hub connection, a long poll).
        int PendingRequests() => requests.Values.Count(started => DateTime.UtcNow - started < TimeSpan.FromSeconds(5));

        // Notes the async void work and timers running before a command, so that the wait after it knows what the command started.
        public void Mark()
        {
            markedOperations = operations;
            markedTimers = Host.PendingTimers;
        }

        // Pumps until the queue has been empty, with no HTTP request in flight and no async void work or timer started since
        // Mark (unless the app waits for the user), for a quiet period; at most maxMs.
        public void WaitIdle(Func<bool> waitingForUser, int quietMs = 150, int maxMs = 15000)
        {
            var clock = Stopwatch.StartNew();
            var lastBusy = 0L;
            while (clock.ElapsedMilliseconds < maxMs)
            {
                if (Pump(10))
                {
                    lastBusy = clock.ElapsedMilliseconds;
                    continue;
                }
                bool background = clock.ElapsedMilliseconds < 6000 && (operations > markedOperations || Host.PendingTimers > markedTimers) && !waitingForUser();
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
