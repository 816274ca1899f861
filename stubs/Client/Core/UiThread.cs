// Stand-in for Android's main looper (part of the Android stand-in that the host plays): one thread
// runs the UI work in order, and awaits started on it come back to it, as on the phone.
// Until Start() is called (plain unit tests), posted work runs at once on the caller's thread.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Cydarex.Stubs
{
    public sealed class UiThread : SynchronizationContext
    {
        static readonly BlockingCollection<(SendOrPostCallback callback, object state)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        static Thread thread;
        bool ended;

        /// <summary>The context of the running app; awaits started on the UI thread come back through it.</summary>
        public static UiThread Context { get; private set; } = new UiThread();

        public static bool IsStarted => thread != null;

        public static bool IsCurrent => thread != null && Thread.CurrentThread == thread;

        public static void Start()
        {
            lock (queue)
            {
                if (thread != null)
                    return;
                thread = new Thread(Loop) { IsBackground = true, Name = "main" };
                thread.Start();
            }
        }

        /// <summary>Tests: the app's process ends. What its awaits would still bring back to the UI thread is dropped.</summary>
        public static void EndProcess()
        {
            Context.ended = true;
            Context = new UiThread();
        }

        static void Loop()
        {
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                SetSynchronizationContext(Context);
                try
                {
                    callback(state);
                }
                catch (Exception ex)
                {
                    StandInConsole.Print("Unhandled exception on the UI thread: " + ex);
                }
            }
        }

        public static void Post(Action action)
        {
            if (thread == null)
                action();
            else
                queue.Add((_ => action(), null));
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            if (thread == null)
                d(state);
            else
                queue.Add((s => { if (!ended) d(s); }, state));
        }

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs the function on the UI thread and waits for its result.</summary>
        public static T Invoke<T>(Func<T> func)
        {
            if (thread == null || IsCurrent)
                return func();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            queue.Add((_ =>
            {
                try { done.SetResult(func()); }
                catch (Exception ex) { done.SetException(ex); }
            }, null));
            return done.Task.GetAwaiter().GetResult();
        }

        public static void Invoke(Action action) => Invoke(() => { action(); return true; });

        /// <summary>Starts the asynchronous work on the UI thread; the task ends when the work does.</summary>
        public static Task InvokeAsync(Func<Task> func)
        {
            if (thread == null || IsCurrent)
                return func();
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            queue.Add((async _ =>
            {
                try { await func(); done.SetResult(true); }
                catch (Exception ex) { done.SetException(ex); }
            }, null));
            return done.Task;
        }
    }
}
