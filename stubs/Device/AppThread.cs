// The console device's app thread (not a stand-in for a package): the phone's main thread. One thread with a
// SynchronizationContext that runs the app's work in order: async continuations, Device.BeginInvokeOnMainThread,
// timers. The device waits for it to "settle" (nothing queued or running, no HTTP call open, for a quiet while).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace ConsoleDevice
{
    sealed class AppThread : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
        readonly object gate = new object();
        readonly Thread thread;
        readonly Action<Exception> unhandled;
        bool busy;
        long posted;
        long lastActivity = Environment.TickCount64;

        public AppThread(Action<Exception> unhandled)
        {
            this.unhandled = unhandled;
            thread = new Thread(Run) { IsBackground = true, Name = "app" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        /// <summary>How many pieces of work have been posted so far.</summary>
        public long Posted { get { lock (gate) return posted; } }

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (gate)
            {
                queue.Enqueue((d, state));
                posted++;
                lastActivity = Environment.TickCount64;
                Monitor.PulseAll(gate);
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent) d(state);
            else Invoke(() => d(state), Timeout.Infinite);
        }

        void Run()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                (SendOrPostCallback d, object state) item;
                lock (gate)
                {
                    while (queue.Count == 0) Monitor.Wait(gate);
                    item = queue.Dequeue();
                    busy = true;
                }
                try { item.d(item.state); }
                catch (Exception e) { unhandled(e); }
                finally
                {
                    lock (gate) { busy = false; lastActivity = Environment.TickCount64; }
                }
            }
        }

        /// <summary>Runs the action on the app thread and waits for it (false if it did not finish in time).</summary>
        public bool Invoke(Action action, int timeoutMs = 30000)
        {
            if (IsCurrent) { action(); return true; }
            var done = new ManualResetEventSlim();
            Post(_ =>
            {
                try { action(); }
                catch (Exception e) { unhandled(e); }
                finally { done.Set(); }
            }, null);
            return done.Wait(timeoutMs);
        }

        /// <summary>Waits until the app has been idle for <paramref name="quietMs"/> with no HTTP call open, at most <paramref name="maxMs"/>.</summary>
        public void Settle(int quietMs = 300, int maxMs = 5000)
        {
            var start = Environment.TickCount64;
            while (Environment.TickCount64 - start < maxMs)
            {
                lock (gate)
                {
                    if (queue.Count == 0 && !busy && HttpWatch.Open == 0 && Environment.TickCount64 - lastActivity >= quietMs) return;
                    if (HttpWatch.Open > 0) lastActivity = Environment.TickCount64;
                }
                Thread.Sleep(20);
            }
        }
    }

    /// <summary>Counts the HttpClient calls in flight (HttpClient's diagnostic events), so settling waits for them.</summary>
    sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static int open;
        public static int Open => Volatile.Read(ref open);

        public static void Start() => DiagnosticListener.AllListeners.Subscribe(new HttpWatch());

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this, (name, a, b) => name.StartsWith("System.Net.Http.HttpRequestOut"));
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref open);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref open);
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }
}
