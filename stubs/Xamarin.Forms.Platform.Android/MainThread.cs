// Stand-in for the Android main looper: the app's UI thread, one dedicated thread working off a queue. It is
// the synchronization context of its own work, so awaits in the app come back to it, and it counts the app's
// async void handlers in flight and its armed timers, so the screen facade can wait until the app has settled.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Platform.Android
{
    sealed class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        int running;
        int operations;
        int timers;

        public static readonly MainThread Current = new MainThread();

        /// <summary>An exception that the app's code threw on the UI thread and did not catch.</summary>
        public Exception Crash { get; set; }

        MainThread()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        /// <summary>Work is queued or running, an async void handler has not finished, or a timer is armed.</summary>
        public bool Busy => queue.Count > 0 || running > 0 || timers > 0;

        public bool Waiting => operations > 0;

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var work in queue.GetConsumingEnumerable())
            {
                Interlocked.Increment(ref running);
                try
                {
                    work();
                    Host.Refresh();
                }
                catch (Exception exception)
                {
                    Crash = exception;
                }
                finally
                {
                    Interlocked.Decrement(ref running);
                }
            }
        }

        public override void Post(SendOrPostCallback callback, object state) => queue.Add(() => callback(state));

        public override void Send(SendOrPostCallback callback, object state) => Invoke(() => { callback(state); return 0; });

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        public void BeginInvoke(Action action) => queue.Add(action);

        /// <summary>Runs the function on the UI thread and returns its result, or throws what it threw.</summary>
        public T Invoke<T>(Func<T> function)
        {
            if (IsCurrent)
            {
                return function();
            }
            var result = new TaskCompletionSource<T>();
            queue.Add(() =>
            {
                try
                {
                    result.SetResult(function());
                }
                catch (Exception exception)
                {
                    result.SetException(exception);
                }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        /// <summary>Calls the callback on the UI thread after each interval for as long as it returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Interlocked.Increment(ref timers);
            Timer timer = null;
            timer = new Timer(_ => queue.Add(() =>
            {
                Interlocked.Decrement(ref timers);
                if (callback())
                {
                    Interlocked.Increment(ref timers);
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    timer.Dispose();
                }
            }), null, interval, Timeout.InfiniteTimeSpan);
        }
    }
}
