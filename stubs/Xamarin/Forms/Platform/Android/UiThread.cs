// Stand-in for Android's main looper: the one UI thread of the simulated phone. Everything Xamarin.Forms
// posts to the main thread (BeginInvokeOnMainThread, timers, awaits on the UI thread) runs on it, in order.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Platform.Android
{
    public static class UiThread
    {
        static readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        static readonly Thread _thread;

        // Raised on the UI thread whenever the queue has run empty, and at least every 250 ms (a frame).
        public static event Action Idle;

        static UiThread()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "UI thread" };
            _thread.Start();
        }

        public static bool IsCurrent => Thread.CurrentThread == _thread;

        public static void Post(Action action) => _queue.Add(action);

        public static void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        // Runs the function on the UI thread and waits for its result; its exception is thrown to the caller.
        public static T Invoke<T>(Func<T> func)
        {
            if (IsCurrent)
                return func();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { done.SetResult(func()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext());
            while (true)
            {
                if (_queue.TryTake(out var action, 250))
                    Run(action);
                if (_queue.Count == 0)
                    Run(() => Idle?.Invoke());
            }
        }

        static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // On a phone this ends the app; here it is printed and the loop goes on.
                Console.WriteLine("[crash] " + e);
            }
        }

        sealed class UiSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => UiThread.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
