// Stand-in for Mono.Android (Android.OS.Looper/Handler): the device's main-thread message loop, run headless.
// Main-thread API (as on Android):
//   Looper.PrepareMainLooper()  - the calling thread becomes the main thread (a host calls it first, as ActivityThread does);
//                                 it also gets a SynchronizationContext that posts to the loop, so awaits resume on it.
//   Looper.Loop()               - the calling (main) thread drains the queue until MainLooper.Quit().
//   Looper.MainLooper.Post(a)   - queue an action; new Handler(Looper.MainLooper).PostDelayed queues it after a delay.
//   Looper.EnsureMainThread()   - called by Forms.Init: if no thread was prepared as main, a dedicated background thread
//                                 is started and runs Loop() (used by tests; Device.InvokeOnMainThreadAsync then works).
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        Thread _thread;
        CancellationTokenSource _quit = new CancellationTokenSource();

        public static Looper MainLooper { get; } = new Looper();
        public bool IsCurrentThread => _thread == System.Threading.Thread.CurrentThread;

        public static void PrepareMainLooper()
        {
            lock (MainLooper)
            {
                if (MainLooper._thread != null && MainLooper._thread != System.Threading.Thread.CurrentThread)
                    throw new InvalidOperationException("The main looper has already been prepared.");
                MainLooper.Claim();
            }
        }

        void Claim()
        {
            _thread = System.Threading.Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
        }

        public static void EnsureMainThread()
        {
            lock (MainLooper)
            {
                if (MainLooper._thread != null) return;
                var ready = new ManualResetEventSlim();
                var t = new Thread(() => { MainLooper.Claim(); ready.Set(); Loop(); }) { IsBackground = true, Name = "main" };
                MainLooper._thread = t;
                t.Start();
                ready.Wait();
            }
        }

        /// <summary>Runs the main loop on the calling thread until Quit.</summary>
        public static void Loop()
        {
            var l = MainLooper;
            if (!l.IsCurrentThread) throw new InvalidOperationException("Loop must run on the thread prepared as main.");
            var token = l._quit.Token;
            try
            {
                foreach (var action in l._queue.GetConsumingEnumerable(token))
                {
                    try { action(); }
                    catch (Exception e) when (l.UnhandledException != null) { l.UnhandledException(e); }
                }
            }
            catch (OperationCanceledException) { }
        }

        /// <summary>When set, an exception thrown by a queued action is handed here and the loop goes on; else it ends the loop (an app crash).</summary>
        public event Action<Exception> UnhandledException;

        public void Quit() => _quit.Cancel();

        public void Post(Action action) => _queue.Add(action);
    }

    public class Handler
    {
        readonly Looper _looper;
        public Handler(Looper looper) { _looper = looper; }
        public bool PostDelayed(Action action, long delayMillis)
        {
            Timer t = null;
            t = new Timer(_ => { t.Dispose(); _looper.Post(action); }, null, Timeout.Infinite, Timeout.Infinite);
            t.Change(Math.Max(0, delayMillis), Timeout.Infinite);
            return true;
        }
    }

    sealed class LooperSynchronizationContext : SynchronizationContext
    {
        readonly Looper _looper;
        public LooperSynchronizationContext(Looper looper) { _looper = looper; }
        public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state)
        {
            if (_looper.IsCurrentThread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Exception error = null;
            _looper.Post(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
            done.Wait();
            if (error != null) throw error;
        }
        public override SynchronizationContext CreateCopy() => this;
    }
}
