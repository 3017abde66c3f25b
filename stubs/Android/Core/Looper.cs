// Stand-in of Android's main looper: one UI thread running a message loop, with its own
// SynchronizationContext so RunOnUiThread, posted work and TaskScheduler.FromCurrentSynchronizationContext
// continuations run there. It also counts the work still under way, so the device can wait for idle.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace StandIn
{
    /// <summary>
    /// Work runs on a background thread that exists only after Start. Until Start is called, Main
    /// is null, whereas Android's main looper is in place before any app code runs.
    /// </summary>
    public sealed class Looper : SynchronizationContext
    {
        static Looper main;
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        int executing, operations, httpInFlight;
        long lastActivity = Stopwatch.GetTimestamp();

        public static Looper Main => main;

        Looper()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
            DiagnosticListener.AllListeners.Subscribe(new ListenerObserver(this));
        }

        public static Looper Start()
        {
            if (main == null)
                main = new Looper();
            return main;
        }

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        /// <summary>True while UI work is queued or running, an async void method is under way or an HTTP call is open.</summary>
        public bool Busy => Volatile.Read(ref executing) > 0 || queue.Count > 0 || Volatile.Read(ref operations) > 0 || Volatile.Read(ref httpInFlight) > 0
            || ThreadPool.PendingWorkItemCount > 0;

        public override string ToString() => $"executing={executing} queued={queue.Count} operations={operations} http={httpInFlight} pool={ThreadPool.PendingWorkItemCount}";

        public TimeSpan SinceLastActivity => Stopwatch.GetElapsedTime(Interlocked.Read(ref lastActivity));

        public void Post(Action action) => queue.Add(action);

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));

        /// <summary>Runs the action on the UI thread and waits for it, passing its exception on.</summary>
        public void Run(Action action)
        {
            if (IsCurrentThread)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() =>
                {
                    try { action(); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                throw new AggregateException(error);
        }

        public T Run<T>(Func<T> func)
        {
            T result = default(T);
            Run(() => { result = func(); });
            return result;
        }

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        public override SynchronizationContext CreateCopy() => this;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                Interlocked.Increment(ref executing);
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // An exception from posted work is handed to Device.Current, if there is one,
                    // and the loop goes on to the next item. On Android an uncaught exception on
                    // the main thread ends the process.
                    Device.Current?.ReportCrash(ex);
                }
                finally
                {
                    Interlocked.Exchange(ref lastActivity, Stopwatch.GetTimestamp());
                    Interlocked.Decrement(ref executing);
                }
            }
        }

        /// <summary>Counts the HTTP requests under way from the events the HTTP stack writes.</summary>
        sealed class ListenerObserver : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            readonly Looper looper;

            public ListenerObserver(Looper looper)
            {
                this.looper = looper;
            }

            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this, name => name == "System.Net.Http.Request" || name == "System.Net.Http.Response");
            }

            public void OnNext(KeyValuePair<string, object> value)
            {
                if (value.Key == "System.Net.Http.Request")
                    Interlocked.Increment(ref looper.httpInFlight);
                else if (value.Key == "System.Net.Http.Response")
                {
                    Interlocked.Decrement(ref looper.httpInFlight);
                    Interlocked.Exchange(ref looper.lastActivity, Stopwatch.GetTimestamp());
                }
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }
    }
}
